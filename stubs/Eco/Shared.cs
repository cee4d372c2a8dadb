// Stand-in for the game server's shared types (texts, events, maths, chat tags, connections): not the real host.
using System;
using System.Collections.Generic;

namespace Eco.Shared.Localization
{
    /// <summary>A text ready to show a player. The stand-in has one language, so nothing is translated.</summary>
    public readonly struct LocString
    {
        private readonly string text;
        public LocString(string text) { this.text = text; }
        public override string ToString() => text ?? string.Empty;
    }

    public static class Localizer
    {
        public static LocString Do(FormattableString text) => new(text.ToString());
        public static LocString DoStr(string text) => new(text);
    }
}

namespace Eco.Shared.Utils
{
    /// <summary>An event whose listeners may be added and fired from any thread.</summary>
    public class ThreadSafeAction<T>
    {
        private readonly List<Action<T>> listeners = new();

        public void Add(Action<T> listener) { lock (listeners) listeners.Add(listener); }
        public void Clear() { lock (listeners) listeners.Clear(); }

        public void Invoke(T arg)
        {
            Action<T>[] current;
            lock (listeners) current = listeners.ToArray();
            foreach (var listener in current) listener(arg);
        }
    }
}

namespace Eco.Shared.Items
{
    /// <summary>Access levels, ordered from none to owner.</summary>
    public enum AccessType { None, Consumer, FullAccess, Owner }
}

namespace Eco.Shared.Math
{
    public readonly record struct Vector2i(int X, int Y);

    public readonly record struct Vector3i(int X, int Y, int Z)
    {
        public Vector2i XZ => new(X, Z);
    }
}

namespace Eco.Shared.Voxel
{
    using Eco.Shared.Math;

    /// <summary>A box of world blocks, both corners included.</summary>
    public readonly record struct WorldRange(Vector3i Min, Vector3i Max);

    public static class PlotUtil
    {
        public static class FromWorldRange
        {
            /// <summary>Every plot position the range covers; in the stand-in each world column is one plot.</summary>
            public static IEnumerable<Vector2i> GetAllPlotWrappedWorldPosInRange(WorldRange range)
            {
                for (int x = range.Min.X; x <= range.Max.X; x++)
                    for (int z = range.Min.Z; z <= range.Max.Z; z++)
                        yield return new Vector2i(x, z);
            }
        }
    }
}

namespace Eco.Shared.Services
{
    public enum DefaultChatTags { General, Secondary }
    public enum MessageCategory { Misc }
}

namespace Eco.Shared.Networking
{
    using System.Linq;
    using Eco.Gameplay.Players;

    /// <summary>A player's connection. A remote call is written to standard output with the player's name.</summary>
    public class Client
    {
        private readonly User user;
        public Client(User user) { this.user = user; }

        public void RPC(string method, params object[] args)
            => Console.WriteLine($"[{user.Name}] {method}: {string.Join(" | ", args.Where(a => a is not Client))}");
    }
}

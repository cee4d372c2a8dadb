// Stand-in for the game server's core utilities, results and its plug-in start: not the real host.
using System;
using System.Collections.Generic;

namespace Eco.Core.Plugins
{
    /// <summary>The start the host calls on each module it loads.</summary>
    public interface IInitializablePlugin
    {
        void Initialize();
    }
}

namespace Eco.Core.Utils
{
    using Eco.Shared.Localization;

    /// <summary>The answer to a question such as "may this player do that": success, or a refusal with its reason.</summary>
    public class Result
    {
        public static readonly Result Succeeded = new(true, string.Empty);

        public bool Success { get; }
        public string Message { get; }

        public Result(bool success, string message) { Success = success; Message = message; }

        public static Result Localize(FormattableString message, bool success) => new(success, Localizer.Do(message).ToString());
        public static Result LocalizeStr(string message, bool success) => new(success, Localizer.DoStr(message).ToString());

        public static implicit operator bool(Result result) => result?.Success ?? false;
    }

    /// <summary>Tracks the queries running now, so that a query made again inside itself shows as reentrant.</summary>
    public class ReentranceDetection<T>
    {
        private readonly HashSet<T> running = new();

        public ReentrantQuery<T> Test(T query)
        {
            lock (running) return new ReentrantQuery<T>(this, query, !running.Add(query));
        }

        internal void End(T query) { lock (running) running.Remove(query); }
    }

    public sealed class ReentrantQuery<T> : IDisposable
    {
        private readonly ReentranceDetection<T> owner;
        private readonly T query;
        public bool IsReentrant { get; }

        internal ReentrantQuery(ReentranceDetection<T> owner, T query, bool isReentrant)
        { this.owner = owner; this.query = query; IsReentrant = isReentrant; }

        public void Dispose() { if (!IsReentrant) owner.End(query); }
    }
}

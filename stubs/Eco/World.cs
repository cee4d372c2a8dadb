// Stand-in for the game server's actions, world objects, land plots and auth: not the real host.
// Each piece answers from what it holds; the lists hold what is added to them.
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Gameplay.Aliases;
using Eco.Gameplay.Players;
using Eco.Gameplay.Property;
using Eco.Shared.Items;
using Eco.Shared.Math;
using Eco.Core.Utils;

namespace Eco.Gameplay.Aliases
{
    /// <summary>A user or a group of users.</summary>
    public interface IAlias
    {
        string MarkedUpName { get; }
        bool Contains(IAlias alias);
    }

    /// <summary>A list of users and groups, itself usable as a group.</summary>
    public class AliasList : List<IAlias>, IAlias
    {
        public string MarkedUpName => string.Join(", ", this.Select(a => a.MarkedUpName));
        public new bool Contains(IAlias alias) => this.Any(a => a.Contains(alias));
        public bool ContainsUser(User user) => Contains(user);
        public bool ContainsAlias(IAlias alias) => Contains(alias);
    }
}

namespace Eco.Gameplay.GameActions
{
    using Eco.Gameplay.Objects;

    public abstract class GameAction
    {
        /// <summary>Set where the action itself may pass auth checks.</summary>
        public bool OverridesAuth { get; set; }
        public List<Deed> Deeds { get; } = new();
        public IEnumerable<Deed> AffectedDeeds() => Deeds;
    }

    public interface IUserGameAction { User Citizen { get; } }
    public interface IAuthGameAction { AccessType AccessNeeded { get; } }
    public interface IWorldObjectGameAction { WorldObject WorldObject { get; } }

    /// <summary>An action a player does, maybe on a world object.</summary>
    public abstract class PlayerAction : GameAction, IUserGameAction, IAuthGameAction, IWorldObjectGameAction
    {
        public User Citizen { get; set; }
        public AccessType AccessNeeded { get; set; }
        public WorldObject WorldObject { get; set; }
    }

    public class ChopTree : PlayerAction { }
    public class DigOrMine : PlayerAction { }
    public class DropGarbage : PlayerAction { }
    public class ClaimOrUnclaimProperty : PlayerAction { }

    public static class GameActionExtensions
    {
        /// <summary>Whether the action passes auth by itself; a missing action does not.</summary>
        public static Result ShouldOverrideAuth(this GameAction action)
            => action?.OverridesAuth == true ? Result.Succeeded : new Result(false, string.Empty);
    }
}

namespace Eco.Gameplay.Objects
{
    public class WorldObject
    {
        public IAlias Owners { get; set; }
        public Vector3i Position3i { get; set; }
        public List<object> Components { get; } = new();
        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();
    }
}

namespace Eco.Gameplay.Components.Auth
{
    public class AuthComponent
    {
        public IAlias Owners { get; set; }
        public Deed Deed { get; set; }
        public AliasList UsersWithFullAccess { get; set; } = new();
        public AliasList UsersWithConsumerAccess { get; set; } = new();
    }
}

namespace Eco.Gameplay.Property
{
    public class Deed
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IAlias Owners { get; set; }
        public AliasList Accessors { get; } = new();
    }

    public class PropertyPlot
    {
        public Deed Deed { get; set; }
        public Guid DeedId => Deed?.Id ?? Guid.Empty;
        public IAlias Owners => Deed?.Owners;

        public Result IsAuthorized(IAlias alias) => Deed != null && Deed.Accessors.Contains(alias)
            ? Result.Succeeded
            : Result.LocalizeStr("Not an accessor of this deed.", false);
    }

    /// <summary>The plots of the world by position; in the stand-in each world column is one plot.</summary>
    public static class PropertyManager
    {
        public static Dictionary<Vector2i, PropertyPlot> Plots { get; } = new();
        public static PropertyPlot GetPlotFromWorldPos(Vector2i pos) => Plots.GetValueOrDefault(pos);
    }
}

namespace Eco.Gameplay.Interactions
{
    public class InteractionContext
    {
        public Player Player { get; set; }
        public object Target { get; set; }
        public bool HasTargetPosition { get; set; }
        public Vector3i TargetPosition { get; set; }
    }
}

namespace Eco.Gameplay.Auth
{
    using Eco.Gameplay.GameActions;
    using Eco.Gameplay.Interactions;
    using Eco.Gameplay.Objects;
    using Eco.Shared.Voxel;

    /// <summary>What the host asks before a player acts.</summary>
    public interface IAuthManager
    {
        Result CanPerform(GameAction action);
        Result IsAuthorized(WorldObject obj, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null);
        Result IsAuthorized(Vector3i pos, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null);
        Result IsAuthorized(Vector2i pos, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null);
        Result IsAuthorized(InteractionContext context, AccessType accessType = AccessType.Consumer, GameAction action = null);
        Result IsAuthorizedOnLandRange(WorldRange range, User user, AccessType access = AccessType.Consumer);
        AccessType GetAuthorizationLevel(WorldObject obj, User user, GameAction action = null);
    }

    /// <summary>The host's auth slot: the auth manager it asks.</summary>
    public static class AuthManager
    {
        public static IAuthManager Current { get; set; }
    }
}

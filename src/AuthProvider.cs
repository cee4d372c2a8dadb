/*
 * Decides whether a user or alias may act on world objects, positions and land, returning a Result
 * that carries a localized denial message when not. Action checks run the rules config first, then
 * the object's AuthComponent or the deeds the action touches, with override actions and the dev
 * tool as late exceptions. Object checks fall back to the plot under the object when it has no
 * AuthComponent, 3D positions reduce to their XZ plot column, and range and interaction checks
 * delegate to these. The object and plot checks run inside a reentrance scope keyed by alias and
 * current thread.
 */
using Eco.Core.Utils;
using Eco.Gameplay.Aliases;
using Eco.Gameplay.Auth;
using Eco.Gameplay.Components.Auth;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Interactions;
using Eco.Gameplay.Objects;
using Eco.Gameplay.Players;
using Eco.Gameplay.Property;
using Eco.Shared.Items;
using Eco.Shared.Math;
using Eco.Shared.Voxel;
using System;
using System.Linq;
using System.Threading;

namespace Eco.Welbeto.Rules {
    internal class AuthProvider : IAuthManager {
        /// <summary>
        /// Static, so one detector serves every instance; ReentranceCheck feeds it the alias paired
        /// with the calling thread.
        /// </summary>
        private static ReentranceDetection<AuthQuery> debugReentranceCheck = new ReentranceDetection<AuthQuery>();

        /// <summary>
        /// Key for the detector: the same alias on two threads gives two distinct queries.
        /// </summary>
        private struct AuthQuery {
            public Thread Thread;
            public IAlias Alias;
        }

        public Result CanPerform(GameAction action) {
            User user = (action as IUserGameAction)?.Citizen;
            // Actions with no citizen behind them are allowed outright.
            if (user == null) return Result.Succeeded;
            // Runs before any ownership test, so a rules denial holds even against the object's
            // owner.
            if (Helpers.ShouldPrevent(RulesDirector.RulesConfig, action, user)) {
                return NotAuthedRules();
            }
            AccessType accessNeeded = (action as IAuthGameAction)?.AccessNeeded ?? AccessType.None;
            if (accessNeeded == AccessType.None) return Result.Succeeded;

            WorldObject obj = (action as IWorldObjectGameAction)?.WorldObject as WorldObject;

            IAlias impacted = null;

            AuthComponent authComp = obj?.GetComponent<AuthComponent>();
            if (authComp != null) {
                // A component without a full-access list is treated as open to everyone.
                if (authComp.UsersWithFullAccess == null) return Result.Succeeded;
                if (authComp.Owners?.Contains(user) ?? false) return Result.Succeeded;
                // For example, an action needing Consumer passes for a full-access user, since the
                // test only asks that the needed level be at most FullAccess.
                if (accessNeeded <= AccessType.FullAccess && authComp.UsersWithFullAccess.ContainsUser(user)) return Result.Succeeded;
                if (accessNeeded <= AccessType.Consumer && authComp.UsersWithConsumerAccess.Contains(user)) return Result.Succeeded;
                // Kept so the denial can name the owners; on the deed path it stays null and the
                // message is generic.
                impacted = obj.Owners;
            } else {
                // Every affected deed must allow the user; a null deed or one without owners
                // counts as allowing, and no deeds at all passes because All is true on an empty
                // sequence.
                if (action.AffectedDeeds().All(deed => deed == null || deed.Owners == null || deed.Owners.Contains(user) || (accessNeeded <= AccessType.FullAccess && deed.Accessors.Contains(user)))) return Result.Succeeded;
            }

            // Override and dev tool are only consulted once ownership has failed.
            if (action.ShouldOverrideAuth()) return Result.Succeeded;
            if (user.DevToolSelected) return Result.Succeeded;
            return NotAuthed(impacted?.MarkedUpName);
        }

        private static ReentrantQuery<AuthQuery> ReentranceCheck(IAlias alias) {
            // Callers dispose the returned query through a using block spanning their whole check.
            return debugReentranceCheck.Test(new AuthQuery() { Alias = alias, Thread = Thread.CurrentThread });
        }

        public Result IsAuthorized(WorldObject obj, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null) {
            if (alias == null) return Result.Localize($"No user provided", false);
            if (obj == null) return Result.Localize($"No object provided", false);
            AuthComponent authComp = obj.GetComponent<AuthComponent>();
            if (authComp == null) {
                // No auth component: the plot under the object decides instead.
                return IsAuthorized(obj.Position3i, alias, access, action);
            }
            using (ReentranceCheck(alias)) {
                if (authComp.UsersWithFullAccess == null) return Result.Succeeded;
                // Owners may be a group containing the alias or the alias itself.
                if ((authComp.Owners?.Contains(alias) ?? false) || authComp.Owners == alias) return Result.Succeeded;
                if (authComp.UsersWithFullAccess.ContainsAlias(alias)) return Result.Succeeded;
                if ((alias as User)?.DevToolSelected ?? false) return Result.Succeeded;
                if (access == AccessType.Consumer) {
                    if (authComp.UsersWithConsumerAccess.Contains(alias)) return Result.Succeeded;
                    Result overrideResult = action.ShouldOverrideAuth();
                    // Only consumer-level requests can be granted by an override; its own Result
                    // is returned.
                    if (overrideResult) return overrideResult;
                }
                return NotAuthed(obj.Owners?.MarkedUpName);
            }
        }
        public Result IsAuthorized(Vector3i pos, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null) {
            // Height is dropped; only X and Z select a plot.
            return IsAuthorized(pos.XZ, alias, access, action);
        }
        public Result IsAuthorized(Vector2i pos, IAlias alias, AccessType access = AccessType.Consumer, GameAction action = null) {
            using (ReentranceCheck(alias)) {
                if ((alias as User)?.DevToolSelected ?? false) return Result.Succeeded;
                PropertyPlot plot = PropertyManager.GetPlotFromWorldPos(pos);
                // Land without a plot or without a deed is open.
                if (plot == null || plot.DeedId == Guid.Empty) return Result.Succeeded;
                if (plot.Owners == null || plot.Owners.Contains(alias)) return Result.Succeeded;
                Result isAuthorized = plot.IsAuthorized(alias);
                // A null answer from the plot counts as a refusal.
                if (isAuthorized != null && isAuthorized) return Result.Succeeded;
                if (access == AccessType.Consumer && action.ShouldOverrideAuth()) return Result.Succeeded;
                return NotAuthed(plot.Owners?.MarkedUpName);
            }
        }

        public Result NotAuthed(string owner) {
            if (owner != null) return Result.Localize($"You are not authorized to do that on {owner}'s property.", false);
            return Result.LocalizeStr($"You are not authorized to do that.", false);
        }
        public Result IsAuthorizedOnLandRange(WorldRange range, User user, AccessType access = AccessType.Consumer) {
            // Stops at the first refused plot and returns that Result, so its owner is named; an
            // empty range succeeds.
            foreach (Vector2i pos in PlotUtil.FromWorldRange.GetAllPlotWrappedWorldPosInRange(range)) {
                // No action is passed, so an override cannot grant access here.
                Result authorized = IsAuthorized(pos, user, access);
                if (!authorized.Success) return authorized;
            }
            return Result.Succeeded;
        }

        public Result IsAuthorized(InteractionContext context, AccessType accessType = AccessType.Consumer, GameAction action = null) {
            User user = context.Player.User;
            // An object target wins over a target position; with neither, the interaction is
            // allowed.
            if (context.Target is WorldObject) return IsAuthorized(context.Target as WorldObject, user, accessType, action);
            if (context.HasTargetPosition) return IsAuthorized(context.TargetPosition, user, accessType, action);
            return Result.Succeeded;
        }

        /// <summary>
        /// Checks run from the highest level down, so the first match is the strongest level the
        /// user holds.
        /// </summary>
        public AccessType GetAuthorizationLevel(WorldObject obj, User user, GameAction action = null) {
            if (obj == null) return AccessType.None;
            AuthComponent authComp = obj.GetComponent<AuthComponent>();
            if (authComp == null) {
                if (action.ShouldOverrideAuth()) {
                    return AccessType.Consumer;
                }
                return AccessType.None;
            }
            // A component bound to no deed makes everyone an owner.
            if (authComp.Deed == null) return AccessType.Owner;
            if (authComp.Deed.Owners?.Contains(user) ?? false) return AccessType.Owner;
            if (authComp.UsersWithFullAccess?.ContainsUser(user) ?? false) return AccessType.FullAccess;
            // The dev tool yields FullAccess, never Owner.
            if (user.DevToolSelected) return AccessType.FullAccess;
            if (authComp.UsersWithConsumerAccess.Contains(user)) return AccessType.Consumer;
            if (action.ShouldOverrideAuth()) {
                return AccessType.Consumer;
            }
            return AccessType.None;
        }
        /// <summary>
        /// Denial text comes from the rules director, not a fixed string.
        /// </summary>
        public static Result NotAuthedRules() => Result.LocalizeStr(RulesDirector.RulesDeny, false);
    }
}

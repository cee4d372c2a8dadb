/*
 * Exercises the auth manager that AuthManager.Current holds once the module has started. Each test
 * gets a new fixture: a chest owned by Owner that carries a lock component owned by Owner, plus
 * three logged-in users. The tests then change the lock's lists, deeds, plots, override flags and
 * dev tools and check the results of CanPerform, IsAuthorized and GetAuthorizationLevel.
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
using Xunit;

namespace Tests
{
    public class AuthTests : ModuleTest
    {
        private readonly IAuthManager auth;
        private readonly User owner, friend, guest;
        private readonly AuthComponent lockComponent = new();
        private readonly WorldObject chest = new();

        public AuthTests()
        {
            auth = AuthManager.Current;
            (owner, friend, guest) = (Login("Owner"), Login("Friend"), Login("Guest"));
            lockComponent.Owners = owner;
            chest.Owners = owner;
            chest.Components.Add(lockComponent);
        }

        /// <summary>
        /// The helper wraps a DigOrMine action carrying the requested access, and optionally an
        /// object, one deed and the override flag, then asks CanPerform.
        /// </summary>
        private Result Act(User user, AccessType access, WorldObject obj = null, Deed deed = null, bool overrides = false)
        {
            var action = new DigOrMine { Citizen = user, AccessNeeded = access, WorldObject = obj, OverridesAuth = overrides };
            if (deed != null) action.Deeds.Add(deed);
            return auth.CanPerform(action);
        }

        private static Deed Deed(User owner, params IAlias[] accessors)
        {
            var deed = new Deed { Owners = owner };
            deed.Accessors.AddRange(accessors);
            return deed;
        }

        [Fact]
        public void CanPerformOnAnObjectFollowsItsLists()
        {
            lockComponent.UsersWithFullAccess.Add(friend);
            Assert.True(Act(owner, AccessType.Owner, chest));
            Assert.True(Act(friend, AccessType.FullAccess, chest));
            Assert.False(Act(friend, AccessType.Owner, chest));
            // A user on neither list is refused with a message that names the chest's owner.
            Assert.Equal("You are not authorized to do that on Owner's property.", Act(guest, AccessType.Consumer, chest).Message);
            lockComponent.UsersWithConsumerAccess.Add(guest);
            Assert.True(Act(guest, AccessType.Consumer, chest));
            Assert.False(Act(guest, AccessType.FullAccess, chest));
            // The override flag lifts the guest from consumer access to a FullAccess request.
            Assert.True(Act(guest, AccessType.FullAccess, chest, overrides: true));
            guest.DevToolSelected = true;
            // A selected dev tool lets the guest pass even an Owner request.
            Assert.True(Act(guest, AccessType.Owner, chest));
            // With the full-access list set to null, the friend's Owner request passes.
            lockComponent.UsersWithFullAccess = null;
            Assert.True(Act(friend, AccessType.Owner, chest));
        }

        [Fact]
        public void CanPerformOnDeedsNeedsEveryDeed()
        {
            // An action with no object and no deeds is allowed at any level.
            Assert.True(Act(guest, AccessType.Owner));
            Assert.True(Act(owner, AccessType.Owner, deed: Deed(owner)));
            Assert.True(Act(friend, AccessType.FullAccess, deed: Deed(owner, friend)));
            // A deed accessor reaches FullAccess but not Owner, and the refusal names no owner.
            Assert.Equal("You are not authorized to do that.", Act(friend, AccessType.Owner, deed: Deed(owner, friend)).Message);
            // A deed with neither owners nor accessors allows even an Owner request.
            Assert.True(Act(guest, AccessType.Owner, deed: new Deed()));
        }

        [Fact]
        public void IsAuthorizedOnAnObject()
        {
            Assert.Equal("No user provided", auth.IsAuthorized(chest, null).Message);
            Assert.Equal("No object provided", auth.IsAuthorized((WorldObject)null, guest).Message);
            lockComponent.UsersWithFullAccess.Add(friend);
            lockComponent.UsersWithConsumerAccess.Add(guest);
            Assert.True(auth.IsAuthorized(chest, owner, AccessType.Owner));
            // Here full access satisfies an Owner request, which CanPerform refused in the first
            // test.
            Assert.True(auth.IsAuthorized(chest, friend, AccessType.Owner));
            Assert.True(auth.IsAuthorized(chest, guest));
            // The override flag does not lift the guest's consumer access to FullAccess, yet at
            // 831 it gives a stranger on no list consumer access.
            Assert.False(auth.IsAuthorized(chest, guest, AccessType.FullAccess, new ChopTree { OverridesAuth = true }));
            var stranger = Login("Stranger");
            Assert.Equal("You are not authorized to do that on Owner's property.", auth.IsAuthorized(chest, stranger).Message);
            Assert.True(auth.IsAuthorized(chest, stranger, AccessType.Consumer, new ChopTree { OverridesAuth = true }));
            stranger.DevToolSelected = true;
            Assert.True(auth.IsAuthorized(chest, stranger, AccessType.Owner));
        }

        [Fact]
        public void IsAuthorizedOnPlotsRangesAndInteractions()
        {
            var fenced = new Vector2i(3, 4);
            PropertyManager.Plots[fenced] = new PropertyPlot { Deed = Deed(owner, friend) };
            PropertyManager.Plots[new Vector2i(5, 5)] = new PropertyPlot();
            // An empty column and a plot without a deed are both open to anyone.
            Assert.True(auth.IsAuthorized(new Vector2i(0, 0), guest));
            Assert.True(auth.IsAuthorized(new Vector2i(5, 5), guest));
            Assert.True(auth.IsAuthorized(fenced, owner));
            Assert.True(auth.IsAuthorized(fenced, friend));
            // The 3D position (3,9,4) is checked on its X and Z, which is the fenced column (3,4).
            Assert.Equal("You are not authorized to do that on Owner's property.", auth.IsAuthorized(new Vector3i(3, 9, 4), guest).Message);
            Assert.True(auth.IsAuthorized(fenced, guest, AccessType.Consumer, new ChopTree { OverridesAuth = true }));
            Assert.False(auth.IsAuthorized(fenced, guest, AccessType.FullAccess, new ChopTree { OverridesAuth = true }));

            var open = new WorldObject { Position3i = new Vector3i(3, 0, 4) };
            // An object with no owners standing on the fenced column is refused to the guest.
            Assert.False(auth.IsAuthorized(open, guest));
            // X from 0 to 2 stays clear of column (3,4), while X from 0 to 3 covers it and is
            // refused.
            Assert.True(auth.IsAuthorizedOnLandRange(new WorldRange(new Vector3i(0, 0, 0), new Vector3i(2, 0, 9)), guest));
            Assert.False(auth.IsAuthorizedOnLandRange(new WorldRange(new Vector3i(0, 0, 0), new Vector3i(3, 0, 9)), guest));

            // An interaction is checked against its target object, or against its target position
            // when it has one. When it has neither, as at 857, it is allowed.
            Assert.False(auth.IsAuthorized(new InteractionContext { Player = guest.Player, Target = chest }));
            Assert.False(auth.IsAuthorized(new InteractionContext { Player = guest.Player, HasTargetPosition = true, TargetPosition = new Vector3i(3, 1, 4) }));
            Assert.True(auth.IsAuthorized(new InteractionContext { Player = guest.Player }));
        }

        [Fact]
        public void AuthorizationLevelFromDeedListsAndTools()
        {
            Assert.Equal(AccessType.None, auth.GetAuthorizationLevel(null, guest));
            Assert.Equal(AccessType.None, auth.GetAuthorizationLevel(new WorldObject(), guest));
            Assert.Equal(AccessType.Consumer, auth.GetAuthorizationLevel(new WorldObject(), guest, new ChopTree { OverridesAuth = true }));
            // While the lock has no deed, even the guest gets Owner level on the chest.
            Assert.Equal(AccessType.Owner, auth.GetAuthorizationLevel(chest, guest));
            // Once the lock has a deed, levels follow the owner and the lists: Owner for the
            // owner, FullAccess for the friend and None for the guest.
            lockComponent.Deed = Deed(owner);
            lockComponent.UsersWithFullAccess.Add(friend);
            Assert.Equal(AccessType.Owner, auth.GetAuthorizationLevel(chest, owner));
            Assert.Equal(AccessType.FullAccess, auth.GetAuthorizationLevel(chest, friend));
            Assert.Equal(AccessType.None, auth.GetAuthorizationLevel(chest, guest));
            Assert.Equal(AccessType.Consumer, auth.GetAuthorizationLevel(chest, guest, new ChopTree { OverridesAuth = true }));
            lockComponent.UsersWithConsumerAccess.Add(guest);
            Assert.Equal(AccessType.Consumer, auth.GetAuthorizationLevel(chest, guest));
            guest.DevToolSelected = true;
            // A dev tool raises the guest to FullAccess here, not to the Owner level that
            // CanPerform granted at 803.
            Assert.Equal(AccessType.FullAccess, auth.GetAuthorizationLevel(chest, guest));
        }
    }
}

/*
 * Checks the permission rules the module adds to the host's auth manager, and the refusal paths of
 * the accept command. Tests change RulesDirector.RulesConfig in memory without saving it, then
 * read results from CanPerform or the captured Output.
 */
using System.Threading.Tasks;
using Eco.Gameplay.Auth;
using Eco.Gameplay.GameActions;
using Eco.Mods.TechTree;
using Eco.Welbeto.Rules;
using Xunit;

namespace Tests
{
    public class RuleTests : ModuleTest
    {
        /// <summary>
        /// Sets all four prevent flags on the live config; nothing is written to file.
        /// </summary>
        private static void PreventAll()
        {
            var config = RulesDirector.RulesConfig;
            config.PreventChopping = config.PreventMining = config.PreventClaiming = config.PreventLittering = true;
        }

        [Fact]
        public void UnacceptedPlayersAreRefusedEachPreventedAction()
        {
            var ann = Login("Ann");
            var auth = AuthManager.Current;
            // Each action must pass before its flag is set and fail with the deny text after.
            // Replacing the config at the end restores the unprevented defaults, which the next
            // iteration's first check relies on.
            foreach (PlayerAction action in new PlayerAction[] { new ChopTree(), new DigOrMine(), new ClaimOrUnclaimProperty(), new DropGarbage() })
            {
                action.Citizen = ann;
                Assert.True(auth.CanPerform(action).Success);
                PreventAll();
                var refused = auth.CanPerform(action);
                Assert.False(refused.Success);
                Assert.Equal(RulesDirector.RulesDeny, refused.Message);
                RulesDirector.RulesConfig = new Config();
            }
        }

        [Fact]
        public void StarterCampAcceptedPlayersAndADisabledModulePass()
        {
            var ann = Login("Ann");
            PreventAll();
            var claim = new ClaimOrUnclaimProperty { Citizen = ann };
            // With a starter camp selected, the claim passes despite the prevent flags, until
            // AllowStarterCamp is turned off.
            ann.Inventory.Toolbar.SelectedItem = new StarterCampItem();
            Assert.True(AuthManager.Current.CanPerform(claim).Success);
            RulesDirector.RulesConfig.AllowStarterCamp = false;
            Assert.False(AuthManager.Current.CanPerform(claim).Success);

            // A disabled module lets the action through, and so does acceptance once the module is
            // back on.
            RulesDirector.RulesConfig.RulesEnabled = false;
            Assert.True(AuthManager.Current.CanPerform(claim).Success);
            RulesDirector.RulesConfig.RulesEnabled = true;
            RulesDirector.UsersAccepted.ListUsers.Add(ann.Id);
            Assert.True(AuthManager.Current.CanPerform(new ChopTree { Citizen = ann }).Success);
        }

        [Fact]
        public async Task AcceptRefusesWhenOffAlreadyAcceptedOrWrongPassword()
        {
            var ann = Login("Ann");
            RulesDirector.RulesConfig.RulesEnabled = false;
            await Commands.WelbetoRulesAccept(ann);
            Assert.Contains("[Ann] chat (General): Accepting rules is not required on this server.", Output);
            RulesDirector.RulesConfig.RulesEnabled = true;

            // With a password required, a missing password and a wrong one both give the error, so
            // it appears twice, and no confirm box opens.
            RulesDirector.RulesConfig.PasswordEnabled = true;
            await Commands.WelbetoRulesAccept(ann);
            await Commands.WelbetoRulesAccept(ann, "wrong");
            Assert.Equal(2, Output.Split("[Ann] error: rules-accept: Wrong or empty password.").Length - 1);
            Assert.Contains("[Ann] ok box: <color=red>Acceptance failed!", Output);
            Assert.DoesNotContain("confirm box", Output);

            Answer("yes");
            await Commands.WelbetoRulesAccept(ann, "SOMESECRETPASSWORD");
            Assert.Contains(ann.Id, RulesDirector.UsersAccepted.ListUsers);
            // Once the user has accepted, a further accept is answered as already done even with a
            // wrong password, and the list keeps one entry.
            await Commands.WelbetoRulesAccept(ann, "wrong");
            Assert.Contains("[Ann] chat (General): You have already accepted server rules.", Output);
            Assert.Single(RulesDirector.UsersAccepted.ListUsers);
        }

        [Fact]
        public async Task AcceptAnsweredNoStoresNothing()
        {
            var ann = Login("Ann");
            Answer("no");
            // A password given when none is required is ignored with a note.
            await Commands.WelbetoRulesAccept(ann, "unneeded");
            Assert.Contains("Password not required on this server, omitting.", Output);
            Assert.Contains("Rules have been rejected.", Output);
            Assert.Empty(RulesDirector.UsersAccepted.ListUsers);
            // Starting again reloads the acceptance file, which must still be empty after the
            // rejected answer.
            Start();
            Assert.Empty(RulesDirector.UsersAccepted.ListUsers);
        }
    }
}

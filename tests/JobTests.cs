/*
 * Exercises the rules module end to end against the captured console and files in the per-test
 * folder. Each test inherits a fresh start from ModuleTest, then drives the module's static state
 * through RulesDirector fields, the Commands methods, logins and answers fed to Console input.
 * Results are checked in the captured Output, in the JSON the module writes, and in live
 * RulesDirector values. Two tests depend on timing: one waits for a delayed login prompt, and one
 * forces two confirmations to overlap.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Auth;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Welbeto.Rules;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class JobTests : ModuleTest
    {
        [Fact]
        public void StartCreatesMissingFilesReadsPresentOnesAndJoinsTheHost()
        {
            // The base constructor has already started the module in an empty folder, so these
            // checks cover first-run defaults. The acceptance file is created and the saved config
            // has rules on. The rules file and confirm message come from the resources, the host's
            // auth manager is replaced, and the core assembly is loaded.
            Assert.True(File.Exists(Config.configAcceptancesFullPath));
            Assert.True(SavedConfig.RulesEnabled);
            Assert.Equal(Eco.Welbeto.Rules.Properties.Resources.Rules, File.ReadAllText(Config.rulesFullNamePath));
            Assert.Equal(Eco.Welbeto.Rules.Properties.Resources.RulesConfirmMessage, RulesDirector.ConfirmMessage);
            Assert.IsType<AuthProvider>(AuthManager.Current);
            Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "welbeto-core");

            // A second Start must read files that now exist. The config file holds only the title,
            // and the checks below show that the title, the deny text and the accepted id 7 all
            // reach RulesDirector.
            File.WriteAllText(Config.configFullNamePath, "{ \"RulesWindowTitle\": \"House rules\" }");
            File.WriteAllText(Config.rulesDenyFullNamePath, "Accept first.");
            File.WriteAllText(Config.configAcceptancesFullPath, "{ \"ListUsers\": [ 7 ] }");
            Start();
            Assert.Equal("House rules", RulesDirector.RulesConfig.RulesWindowTitle);
            Assert.Equal("Accept first.", RulesDirector.RulesDeny);
            Assert.Equal(new[] { 7 }, RulesDirector.UsersAccepted.ListUsers);
        }

        [Fact]
        public async Task LoginPromptsOnlyUnacceptedPlayersWhileEnabled()
        {
            // Ignored logs in while the module is off, so no prompt is expected for that user even
            // after the module is switched back on.
            RulesDirector.RulesConfig.RulesEnabled = false;
            Login("Ignored");
            RulesDirector.RulesConfig.RulesEnabled = true;
            // Adds Count + 1, the id the test relies on Veteran receiving when created next, so
            // Veteran is already accepted at login.
            RulesDirector.UsersAccepted.ListUsers.Add(UserManager.Users.Count + 1);
            Login("Veteran");
            Login("Newbie");
            // No prompt has appeared yet right after login, because it comes later.
            Assert.DoesNotContain("[Newbie] chat", Output);
            // Polls every 100 ms for up to 20 seconds. The range check then requires the
            // notification to arrive no sooner than 7 seconds after the wait began.
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (waited.Elapsed.TotalSeconds < 20 && !Output.Contains("[Newbie] chat")) await Task.Delay(100);
            Assert.InRange(waited.Elapsed.TotalSeconds, 7, 20);
            Assert.Contains("[Newbie] chat (Secondary): " + RulesDirector.RulesNotification, Output);
            Assert.DoesNotContain("[Veteran] chat", Output);
            Assert.DoesNotContain("[Ignored] chat", Output);
        }

        [Fact]
        public void CommandsAreGroupedUnderOneParent()
        {
            var methods = typeof(Commands).GetMethods(BindingFlags.Public | BindingFlags.Static);
            // Single fails unless exactly one public static method carries ChatCommandAttribute,
            // and that command must be named welbetoRules.
            Assert.Equal("welbetoRules", methods.Single(m => m.GetCustomAttribute<ChatCommandAttribute>() != null).GetCustomAttribute<ChatCommandAttribute>().Name);
            var subCommands = methods.Select(m => m.GetCustomAttribute<ChatSubCommandAttribute>()).Where(a => a != null).ToList();
            // Thirteen subcommands are expected, and each one must name that command as its
            // parent.
            Assert.Equal(13, subCommands.Count);
            Assert.All(subCommands, a => Assert.Equal("welbetoRules", a.Parent));
        }

        [Fact]
        public void EnableSavesAndReportsStatus()
        {
            // Passing false turns the module off. The change must reach the config file, not only
            // memory.
            Commands.WelbetoRulesEnable(Login("Admin", true), false);
            Assert.False(SavedConfig.RulesEnabled);
            Assert.Contains("[Admin] chat (General): Server Rules module is now disabled.", Output);
        }

        [Fact]
        public void ReloadRereadsConfigAndTexts()
        {
            File.WriteAllText(Config.configFullNamePath, "{ \"PreventMining\": true }");
            File.WriteAllText(Config.rulesFullNamePath, "New rules");
            File.WriteAllText(Config.confirmFullNamePath, "{0}, agree?");
            File.WriteAllText(Config.rulesDenyFullNamePath, "Denied");
            File.WriteAllText(Config.rulesNotificationFullNamePath, "Read them");
            Commands.WelbetoRulesReload(Login("Admin", true));
            Assert.True(RulesDirector.RulesConfig.PreventMining);
            Assert.Equal(new[] { "New rules", "{0}, agree?", "Denied", "Read them" },
                new[] { RulesDirector.RulesText, RulesDirector.ConfirmMessage, RulesDirector.RulesDeny, RulesDirector.RulesNotification });
            Assert.Contains("Server Rules config has been reloaded from file.", Output);
        }

        [Fact]
        public void PreventSetsTheNamedActionIgnoringSpaceAndCase()
        {
            var admin = Login("Admin", true);
            // Spaces inside and around the name are tolerated, and so is upper case. The tuple
            // below lists chopping, mining, claiming and littering, so only the last two must be
            // set.
            Commands.WelbetoRulesPrevent(admin, " Lit tering ", true);
            Commands.WelbetoRulesPrevent(admin, "CLAIMING", true);
            var saved = SavedConfig;
            Assert.Equal((false, false, true, true), (saved.PreventChopping, saved.PreventMining, saved.PreventClaiming, saved.PreventLittering));

            // An unknown name is reported as an error that quotes the input as given.
            Commands.WelbetoRulesPrevent(admin, "swimming", true);
            Assert.Contains("[Admin] error: rules-prevent: Unable to find swimming.", Output);
        }

        [Fact]
        public void PasswordAndRequirementAreSaved()
        {
            var admin = Login("Admin", true);
            Commands.WelbetoRulesPass(admin, "bluefish");
            Commands.WelbetoRulesPassEnabled(admin, true);
            Assert.Equal(("bluefish", true), (SavedConfig.Password, SavedConfig.PasswordEnabled));
            Assert.Contains("Password has been set to: bluefish", Output);
            Assert.Contains("PasswordEnabled is now True.", Output);
        }

        [Fact]
        public void NotAcceptedListsTheOthersOrSaysAllAccepted()
        {
            var admin = Login("Admin", true);
            Login("Zed");
            Commands.WelbetoRulesShowNot(admin);
            Assert.Contains("[Admin] panel \"Server Rules Module\":", Output);
            // The admin issuing the command is listed too, since no one has accepted. The names
            // are joined with a comma and a line break.
            Assert.Contains("accepted server rules yet:<br></size> Admin,<br> Zed", Output);

            // Once every user id is accepted, the command switches to its all-accepted message.
            RulesDirector.UsersAccepted.ListUsers.AddRange(UserManager.Users.Select(u => u.Id));
            Commands.WelbetoRulesShowNot(admin);
            Assert.Contains("All players on this server have accepted the rules.", Output);
        }

        [Fact]
        public void ShowConfigHidesThePassword()
        {
            Commands.WelbetoRulesShowConfig(Login("Admin", true));
            Assert.Contains("[Admin] panel \"Settings\":", Output);
            Assert.Contains("PreventMining\t\t\t\t\t<color=green>False</color>", Output);
            Assert.Contains("viewable only inside the file.", Output);
            // The password value must not be printed; only a note that it is kept in the file
            // appears.
            Assert.DoesNotContain("someSecretPassword", Output);
        }

        [Fact]
        public void ShowOpensTheRulesUnderTheSetTitle()
        {
            var admin = Login("Admin", true);
            // The title is saved and then used as the panel heading when an ordinary player opens
            // the rules.
            Commands.WelbetoRulesWindowTitle(admin, "House rules");
            Assert.Equal("House rules", SavedConfig.RulesWindowTitle);
            Commands.WelbetoRulesShow(Login("Ann"));
            Assert.Contains("[Ann] panel \"House rules\":" + Environment.NewLine + RulesDirector.RulesText, Output);
        }

        [Fact]
        public void TestCommandsShowTheConfirmDenyAndNotifyTexts()
        {
            var admin = Login("Admin", true);
            Commands.WelbetoRulesShowButton(admin);
            Commands.WelbetoRulesTestDeny(admin);
            Commands.WelbetoRulesTestNotify(admin);
            // The confirm message is a format string whose placeholder receives the player's name.
            Assert.Contains("[Admin] PopupConfirmBox: " + string.Format(RulesDirector.ConfirmMessage, "Admin"), Output);
            Assert.Contains("[Admin] error: " + RulesDirector.RulesDeny, Output);
            Assert.Contains("[Admin] chat (Secondary): " + RulesDirector.RulesNotification, Output);
        }

        [Fact]
        public async Task AcceptStoresTheUserAndTellsEveryone()
        {
            var watcher = Login("Watcher");
            var ann = Login("Ann");
            // Queues a yes for the confirm box that the accept command will show.
            Answer("yes");
            await Commands.WelbetoRulesAccept(ann);
            Assert.Contains("[Ann] confirm box (yes/no): " + string.Format(RulesDirector.ConfirmMessage, "Ann"), Output);
            // The id is looked up in the file, showing the acceptance was saved and not only kept
            // in memory.
            Assert.Contains(ann.Id, JsonConvert.DeserializeObject<Entities.AcceptanceStorage>(File.ReadAllText(Config.configAcceptancesFullPath)).ListUsers);
            Assert.Contains("[Ann] ok box: <color=yellow>Acceptance succeeded!", Output);
            Assert.Contains("[Watcher] chat (General): Ann has accepted server rules.", Output);
            // Seeing the broadcast does not mark the watcher as accepted.
            Assert.DoesNotContain(watcher.Id, RulesDirector.UsersAccepted.ListUsers);

            // Bob confirms two dialogs that were open at the same time: he is stored once.
            var bob = Login("Bob");
            // The reader waits until the output holds two Bob confirm boxes, which makes Split
            // return three pieces. Both dialogs are therefore open before either gets its yes.
            Console.SetIn(new YesWhenBothOpen(() => Output.Split("[Bob] confirm box").Length == 3));
            // Both accepts run on pool threads at once, and the count check then requires Bob to
            // be stored a single time.
            await Task.WhenAll(Task.Run(() => Commands.WelbetoRulesAccept(bob)), Task.Run(() => Commands.WelbetoRulesAccept(bob)));
            Assert.Equal(1, RulesDirector.UsersAccepted.ListUsers.Count(id => id == bob.Id));
        }

        /// <summary>
        /// Blocks each ReadLine for up to 5000 ms until the condition holds, then answers yes even
        /// if it never did.
        /// </summary>
        private sealed class YesWhenBothOpen(Func<bool> bothOpen) : TextReader
        {
            public override string ReadLine() { SpinWait.SpinUntil(bothOpen, 5000); return "yes"; }
        }

        [Fact]
        public void GroupPermissionAnswersAsWritten()
        {
            // Reached through the interface, a new Config with no setup must report this
            // identifier and permit a plain group user.
            IGroupAuthorizable config = new Config();
            Assert.Equal("WelbetoToolbox-Rules", config.Identifier);
            Assert.True(config.Permit(new SimpleGroupUser()));
        }
    }
}

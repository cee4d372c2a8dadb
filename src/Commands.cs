/*
 * Chat commands in the welbetoRules group let admins switch the module on or off, reload its
 * files, set blocked actions, the password and the window title, and inspect status, while players
 * read and accept the rules. Each setter writes a field on RulesDirector.RulesConfig and then
 * calls RulesDirector.SaveConfig inside RulesDirector.configSaveLock, so saves from different
 * commands cannot interleave. Acceptance runs through WelbetoRulesAccept: a password check, then a
 * confirmation dialog, then an entry in RulesDirector.UsersAccepted, which
 * Helpers.HasAcceptedRules reads. Reloading replaces the config object and re-reads every textual
 * resource listed in Config.textualResourcesList.
 */
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Players;
using Eco.Shared.Localization;
using Eco.Shared.Utils;
using System.Linq;
using System.Text;
using Eco.Gameplay.Systems.TextLinks;
using System.Threading.Tasks;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Eco.Welbeto;

namespace Eco.Welbeto.Rules
{
    /// <summary>
    /// The chat attributes below register each static method as a command, and the User parameter
    /// is the player who issued it.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Needed for future matrix calls - aka in web panel.")]
    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "Any day now.")]
    [SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Needed for future features.")]
    internal class Commands : IChatCommandHandler
    {
        /// <summary>
        /// This parent command has an empty body. The subcommands name it as their group, so it
        /// exists to anchor them in the command help.
        /// </summary>
        [ChatCommand("welbetoRules", "WelbetoToolbox: Rules related commands.", ChatAuthorizationLevel.User)]
        public static void WelbetoRules()
        {
            //only to display in command helper
        }

        [ChatSubCommand("welbetoRules", "Enables or disables Server Rules module.", "rules-enable", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesEnable(User user, bool enable)
        {
            // The flag is assigned and saved under the save lock. The status message is sent only
            // after SaveConfig returns, and an exception goes to ErrorUnableModule with the
            // requested state.
            lock (RulesDirector.configSaveLock)
            {
                RulesDirector.RulesConfig.RulesEnabled = enable;
                try
                {
                    RulesDirector.SaveConfig();
                    Welbeto.Helpers.Chat.SendPlayerConfModuleStatus(user, Config.moduleName, enable);
                }
                catch (Exception ex) { Welbeto.Errors.ErrorUnableModule(user, "rules-enable", enable, Config.moduleName, ex); }
            }
        }

        [ChatSubCommand("welbetoRules", "Reloads settings and text files of Server Rules module.", "rules-reload", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesReload(User user)
        {
            var identifier = "rules-reload";
            try
            {
                // Order matters: the config object is replaced first, then each textual resource
                // is loaded in list order. LoadAssignTextuals' return value is discarded. An
                // exception stops the remaining steps, and the issuer gets its message.
                RulesDirector.RulesConfig = RulesDirector.LoadConfig();
                Config.textualResourcesList.ForEach(x => _ = RulesDirector.LoadAssignTextuals(x));
                Welbeto.Helpers.Chat.SendPlayerConf(user,
                    Welbeto.Helpers.Textual.LocalizeFormat("{0} config has been reloaded from file.", Config.moduleName));
                Log.LogMe(
                    Welbeto.Helpers.Textual.LocalizeFormat("{0} has reloaded {1} config from the file.", user.Name, Config.moduleName));
            }
            catch (Exception ex)
            {
                Welbeto.Errors.Error(user, identifier, Welbeto.Helpers.Textual.LocalizeStr("Unable to load data."), ex.Message);
            }
        }

        [ChatSubCommand("welbetoRules", "Sets prevented action for Server Rules module.", "rules-prevent", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesPrevent(User user, string preventedAction, bool enabled)
        {
            var identifier = "rules-prevent";
            // All whitespace is removed before matching, so "Chop ping" becomes "Chopping". The
            // comparison then ignores case, so it still matches "chopping".
            preventedAction = System.Text.RegularExpressions.Regex.Replace(preventedAction, @"\s", "");
            // A name not in Config.blockablesStrings goes to the error branch, and nothing is
            // changed or saved.
            if (Config.blockablesStrings.Any(a => a.Equals(preventedAction, StringComparison.OrdinalIgnoreCase)))
            {
                // Each branch compares against a fixed index in Config.blockablesStrings (0
                // chopping, 1 mining, 2 claiming, 3 littering), so reordering that list changes
                // which flag a name sets. The four strings differ, so at most one branch runs.
                if (preventedAction.Equals(Config.blockablesStrings[0], StringComparison.OrdinalIgnoreCase)) { RulesDirector.RulesConfig.PreventChopping = enabled; Welbeto.Helpers.Chat.SendPlayerConfProperty(user, Welbeto.Helpers.Textual.LocalizeStr("Prevent Chopping"), enabled); }
                if (preventedAction.Equals(Config.blockablesStrings[1], StringComparison.OrdinalIgnoreCase)) { RulesDirector.RulesConfig.PreventMining = enabled; Welbeto.Helpers.Chat.SendPlayerConfProperty(user, Welbeto.Helpers.Textual.LocalizeStr("Prevent Mining"), enabled); }
                if (preventedAction.Equals(Config.blockablesStrings[3], StringComparison.OrdinalIgnoreCase)) { RulesDirector.RulesConfig.PreventLittering = enabled; Welbeto.Helpers.Chat.SendPlayerConfProperty(user, Welbeto.Helpers.Textual.LocalizeStr("Prevent Littering"), enabled); }
                if (preventedAction.Equals(Config.blockablesStrings[2], StringComparison.OrdinalIgnoreCase)) { RulesDirector.RulesConfig.PreventClaiming = enabled; Welbeto.Helpers.Chat.SendPlayerConfProperty(user, Welbeto.Helpers.Textual.LocalizeStr("Prevent Claiming"), enabled); }
                // The save happens after the flag is set and the issuer has been told, and the
                // lock serializes it with the other commands' saves.
                lock (RulesDirector.configSaveLock)
                {
                    RulesDirector.SaveConfig();
                }
            }
            else
            {
                Welbeto.Errors.Error(user, identifier,
                    Welbeto.Helpers.Textual.LocalizeFormat(
                    "Unable to find {0}. Make sure you typed the action name correctly.", preventedAction));
            }
        }

        [ChatSubCommand("welbetoRules", "Sets password phrase for Rules acceptance.", "rules-password", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesPass(User user, string password)
        {
            var identifier = "rules-password";
            // The password is stored exactly as typed. WelbetoRulesAccept compares it ignoring
            // case, so the case chosen here does not affect players.
            RulesDirector.RulesConfig.Password = password;
            try
            {
                lock (RulesDirector.configSaveLock)
                {
                    RulesDirector.SaveConfig();
                    // The confirmation repeats the new password to the issuer in chat.
                    Welbeto.Helpers.Chat.SendPlayerConfPropertySet(user, "Password", password);
                }
            }
            catch
            {
                // Any exception from saving becomes a generic saving error for the issuer, and its
                // message is not passed on.
                Welbeto.Errors.ErrorSavingData(user, identifier);
            }
        }

        [ChatSubCommand("welbetoRules", "Changes the password requirement for Rules acceptance.", "rules-requirepass", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesPassEnabled(User user, bool enabled)
        {
            var identifier = "rules-requirepass";
            // When enabled, WelbetoRulesAccept rejects any argument that differs from Password.
            // When disabled, a supplied password is ignored with a notice.
            RulesDirector.RulesConfig.PasswordEnabled = enabled;
            try
            {
                lock (RulesDirector.configSaveLock)
                {
                    RulesDirector.SaveConfig();
                    Welbeto.Helpers.Chat.SendPlayerConfProperty(user, "PasswordEnabled", enabled);
                }
            }
            catch
            {
                Welbeto.Errors.ErrorSavingData(user, identifier);
            }
        }

        [ChatSubCommand("welbetoRules", "Shows users who haven't acceptted the rules yet", "rules-not", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesShowNot(User user)
        {
            // UserManager.Users is scanned twice. The Any check picks between the panel and the
            // all-accepted message, then the filtered list, sorted by name, builds the panel body.
            if (UserManager.Users.ToList().Any(u => !Helpers.HasAcceptedRules(u)))
            {
                var userList = UserManager.Users.Where(u => !Helpers.HasAcceptedRules(u)).OrderBy(x => x.Name).ToList();
                // Entries are joined with a comma and a <br> tag, so each user appears on its own
                // line in the panel.
                string names = string.Join(",<br> ", userList);
                // Format slots 0 to 4 carry the size and colour tags, so only "haven't" is red and
                // the whole heading is enlarged. Slot 5 receives the joined names.
                string responseMsg = Welbeto.Helpers.Textual.LocalizeFormat(
                    "{0}Users who {1}haven't{2} accepted server rules yet:{3}{4} {5}",
                    "<size=24>",
                    "<color=red>",
                    "</color>",
                    "<br>",
                    "</size>",
                    names);

                // The panel opens only for an online issuer, and an offline one receives nothing.
                // The panel id ends with the issuer's name, so each admin gets a separate panel.
                if (Welbeto.Helpers.Player.IsOnline(user))
                { user.Player.OpenCustomPanel(Welbeto.Helpers.Textual.LocalizeStr("Server Rules Module"), responseMsg, "nidtoolbox" + user.Name); return; }
            }
            else
            {
                Welbeto.Helpers.Chat.SendPlayerConf(user, "All players on this server have accepted the rules.");
            }
        }

        [ChatSubCommand("welbetoRules", "Shows current configuration of the module.", "rules-showconfig", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesShowConfig(User user)
        {
            // The live config reference is read once, so every row comes from the same object even
            // if a reload replaces RulesDirector.RulesConfig meanwhile.
            var config = RulesDirector.RulesConfig;
            StringBuilder sb = new();

            string header = Welbeto.Helpers.Display.TextDisplayColumn("<size=24>" + "<u>" + "Setting name" + "</u>" + "</size>", 5, "<size=24>" + "<u>" + "Status" + "</u>" + "</size>");
            // Labels come from nameof, so renaming a Config property also renames its row label
            // and the key passed to LocalizeStr.
            string rulesEnabledLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.RulesEnabled));
            string informEveryoneLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.InformEveryone));
            string preventClaimingLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.PreventClaiming));
            string preventChoppingLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.PreventChopping));
            string preventMiningLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.PreventMining));
            string preventLitteringLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.PreventLittering));
            string allowStarterCampLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.AllowStarterCamp));
            string windowTitleLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.RulesWindowTitle));
            string passwordEnabledLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.PasswordEnabled));
            string passwordLabel = Welbeto.Helpers.Textual.LocalizeStr(nameof(config.Password));
            string passwordNote = Welbeto.Helpers.Textual.LocalizeStr("viewable only inside the file.");

            _ = sb.AppendLine(header);
            _ = sb.AppendLine();
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(rulesEnabledLabel, 5, "<color=green>" + config.RulesEnabled.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(informEveryoneLabel, 4, "<color=green>" + config.InformEveryone.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(preventClaimingLabel, 4, "<color=green>" + config.PreventClaiming.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(preventChoppingLabel, 4, "<color=green>" + config.PreventChopping.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(preventMiningLabel, 5, "<color=green>" + config.PreventMining.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(preventLitteringLabel, 4, "<color=green>" + config.PreventLittering.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(allowStarterCampLabel, 4, "<color=green>" + config.AllowStarterCamp.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(windowTitleLabel, 4, "<color=green>" + config.RulesWindowTitle.ToString() + "</color>"));
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(passwordEnabledLabel, 4, "<color=green>" + config.PasswordEnabled.ToString() + "</color>"));
            // The password value itself never reaches the panel; its row shows only a note that it
            // can be read in the file.
            _ = sb.AppendLine(Welbeto.Helpers.Display.TextDisplayColumn(passwordLabel, 6, "<i>" + passwordNote + "</i>"));

            // The panel id includes the issuer's name, so each admin's settings panel is distinct.
            user.Player.OpenCustomPanel("Settings", sb.ToString(), "welbeto-rules-settings" + user.Name);
        }

        [ChatSubCommand("welbetoRules", "Displays current Rules.", "rules-show", ChatAuthorizationLevel.User)]
        public static void WelbetoRulesShow(User user)
        {
            // Shows the rules text held by RulesDirector.RulesText under the configured window
            // title. Any user may run it.
            user.Player.OpenCustomPanel(RulesDirector.RulesConfig.RulesWindowTitle, RulesDirector.RulesText, "rules-show" + user.Name);
        }

        [ChatSubCommand("welbetoRules", "Triggers confirm button for testing.", "rules-showbutton", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesShowButton(User user)
        {
            // ConfirmMessage is used as a composite format string with the user's name as argument
            // 0, so any {0} in the text becomes that name. The static box only displays the
            // dialog, and nothing is recorded from the answer.
            Helpers.ConfirmBoxStatic(user, FormattableStringFactory.Create(RulesDirector.ConfirmMessage, user.Name));
        }

        [ChatSubCommand("welbetoRules", "Shows rules acceptance form.", "rules-accept", ChatAuthorizationLevel.User)]
        public static async Task WelbetoRulesAccept(User user, string password = null)
        {
            var identifier = "rules-accept";

            // With the module disabled, the command returns before any acceptance check, password
            // check or dialog.
            if (!RulesDirector.RulesConfig.RulesEnabled) { Welbeto.Helpers.Chat.SendPlayerConf(user, "Accepting rules is not required on this server."); return; }

            // Arguments 0 to 17 fill the colour, line-break and closing-tag slots in order.
            // Inserting a placeholder into the template means shifting every later argument.
            string failed = Welbeto.Helpers.Textual.LocalizeFormat(
                "{0}Acceptance failed!{1}{2}{3}In order to {4}accept{5} te rules, you need to provide {6}password{7}. {8}It is {9}hidden{10} whithin text at {11}/rules-show{12}.{13}To invoke acceptance dialog, use command: {14}{15}{16}/rules-accept hiddenPass{17}",
                "<color=red>",
                "</color>",
                "<br>",
                "<br>",
                "<color=yellow>",
                "</color>",
                "<color=yellow>",
                "</color>",
                "<br>",
                "<color=#99ccff>",
                "</color>",
                "<color=yellow>",
                "</color>",
                "<br>",
                "<br>",
                "<br>",
                "<color=yellow>",
                "</color>");

            string succeeded = Welbeto.Helpers.Textual.LocalizeFormat(
                "{0}Acceptance succeeded!{1} {2}{3}You can now enjoy unrestricted server access.",
                "<color=yellow>",
                "</color>",
                "<br>",
                "<br>");

            string textConfirm = RulesDirector.ConfirmMessage;
            // Acceptance state and the password flag are sampled here, before the dialog. The lock
            // further down checks acceptance again because the await lets other calls run in
            // between.
            bool isAlreadyAccepted = Helpers.HasAcceptedRules(user);
            bool passRequired = RulesDirector.RulesConfig.PasswordEnabled;

            // The branches are ordered so that an already-accepted user stops here before any
            // password check, even if they supplied a wrong password.
            if (isAlreadyAccepted) //Check for already accepted.
            {
                Welbeto.Helpers.Chat.SendPlayerConf(user, "You have already accepted server rules.");
                var alreadyMessage = Welbeto.Helpers.Textual.LocalizeFormat("User {0} has already accepted server rules before.", user.Name);
                Log.LogMe(alreadyMessage);
                return;
            }
            else if (passRequired) //Check for password phrase.
            {
                // A missing argument is replaced by empty text, so Equals always receives a string
                // rather than null.
                if (password is null) { password = string.Empty; }
                // The comparison ignores case. With Password set to Apple, the arguments apple and
                // APPLE both pass, while Apple1 fails.
                if (!RulesDirector.RulesConfig.Password.Equals(password, StringComparison.OrdinalIgnoreCase))
                {
                    Welbeto.Errors.Error(user, identifier, Welbeto.Helpers.Textual.LocalizeStr("Wrong or empty password."));
                    // The chat error is sent first. The OK box with the how-to text goes only to a
                    // player who is still online.
                    if (Welbeto.Helpers.Player.IsOnline(user)) { user.Player.OkBox(Welbeto.Helpers.Textual.Localize(failed)); }
                    return;
                }
            }
            else
            {
                // Without the password requirement, a supplied password only triggers a notice,
                // and the flow continues to the dialog.
                if (password != null) { Welbeto.Helpers.Chat.SendPlayerConf(user, "Password not required on this server, omitting."); }
            }

            // A player who is offline gets no dialog, and the method ends without recording
            // acceptance.
            if (Welbeto.Helpers.Player.IsOnline(user))
            {
                // The await lasts until the player answers. Declining takes the else branch and
                // leaves acceptance unrecorded, so the command can be run again.
                if (await Welbeto.Helpers.Awaitable.ConfirmBoxAsync(user, FormattableStringFactory.Create(textConfirm, user.Name)))
                {
                    // The id is added to the in-memory list before the list is saved. If the
                    // commit fails, the player counts as accepted until restart. The add and the
                    // save share the save lock, and the id is added only once, as another dialog
                    // may have been confirmed since the HasAcceptedRules guard.
                    lock (RulesDirector.configSaveLock)
                    {
                        if (!Helpers.HasAcceptedRules(user)) { RulesDirector.UsersAccepted.ListUsers.Add(user.Id); }
                        RulesDirector.CommitAcceptanceStorage(RulesDirector.UsersAccepted);
                    }
                    Welbeto.Helpers.Chat.SendPlayerConf(user, succeeded);
                    // Online status is checked again because the player may have left while the
                    // dialog was open.
                    if (Welbeto.Helpers.Player.IsOnline(user)) { user.Player.OkBox(Welbeto.Helpers.Textual.Localize(succeeded)); }

                    if (RulesDirector.RulesConfig.InformEveryone)
                    {
                        // The broadcast uses the user's UILink for the name, while the log line
                        // below uses the plain name.
                        var allInformMessage = Welbeto.Helpers.Textual.LocalizeFormat("{0} has accepted server rules.", user.UILink());
                        Welbeto.Helpers.Chat.SendAllConf(allInformMessage);
                    }
                    var consoleInformMessage = Welbeto.Helpers.Textual.LocalizeFormat("{0} has accepted server rules", user.Name);
                    Log.LogMe(consoleInformMessage);
                }
                else
                {
                    // Rejection is written through Textual.WriteLine rather than Log.LogMe, and it
                    // changes no stored state.
                    Welbeto.Helpers.Chat.SendPlayerConf(user, "Rules have been rejected. You can try accept again, when you are ready.");
                    Welbeto.Helpers.Textual.WriteLine(Welbeto.Helpers.Textual.LocalizeFormat("{0} has rejected server rules for now.", user.Name));
                }
            }
        }

        [ChatSubCommand("welbetoRules", "Sets new title for Rules pop-up window.", "rules-WindowTitle", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesWindowTitle(User user, string windowTitle)
        {
            var identifier = "rules-WindowTitle";
            // The title is stored as given and becomes the panel title that rules-show uses.
            RulesDirector.RulesConfig.RulesWindowTitle = windowTitle;
            try
            {
                lock (RulesDirector.configSaveLock)
                {
                    RulesDirector.SaveConfig();
                    Welbeto.Helpers.Chat.SendPlayerConfPropertySet(user, "WindowTitle", windowTitle);
                }
            }
            catch
            {
                Welbeto.Errors.ErrorSavingData(user, identifier);
            }
        }

        [ChatSubCommand("welbetoRules", "Triggers action deny message for testing.", "rules-testDeny", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesTestDeny(User user)
        {
            try
            {
                // Shows the deny text as a player error, the same kind of message players see when
                // an action is blocked, so admins can preview it. Any exception is treated as the
                // issuer having gone offline.
                user.Player.Error(Welbeto.Helpers.Textual.Localize(RulesDirector.RulesDeny));
            }
            catch (Exception)
            {
                Welbeto.Errors.ErrorConsole(Welbeto.Helpers.Textual.LocalizeStr("Requesting user no longer online."));
            }
        }

        [ChatSubCommand("welbetoRules", "Triggers rules notification for testing.", "rules-testNotify", ChatAuthorizationLevel.Admin)]
        public static void WelbetoRulesTestNotify(User user)
        {
            try
            {
                // Sends the same RulesNotification text that Helpers.ShowPrompt sends to players
                // who have not accepted at login, so admins can preview it.
                Welbeto.Helpers.Chat.SendPlayerConf(true, user, RulesDirector.RulesNotification);
            }
            catch (Exception)
            {
                Welbeto.Errors.ErrorConsole(Welbeto.Helpers.Textual.LocalizeStr("Requesting user no longer online."));
            }
        }
    }
}

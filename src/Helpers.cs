/*
 * Decides whether a player's game action is blocked, checks rules acceptance, sends a delayed
 * login notification and checks the loaded core assembly version. HasAcceptedRules is the one
 * lookup into RulesDirector.UsersAccepted that ShowPrompt, ShouldPrevent and the commands share.
 * ShouldPrevent combines that lookup with the config flags. ShowPrompt blocks its thread for
 * several seconds, so callers run it off the login path.
 */
using Eco.Gameplay.Items;
using Eco.Gameplay.Systems.Chat;
using Eco.Mods.TechTree;
using Eco.Gameplay.Players;
using Eco.Gameplay.GameActions;
using Eco.Shared.Utils;
using Eco.Shared.Networking;
using Eco.Shared.Localization;
using NLog;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using EM = Eco.EM.Framework.Logging.Logger;
using Eco.Shared.Services;
using System.Diagnostics.CodeAnalysis;

namespace Eco.Welbeto.Rules
{
    [SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Needed for future features.")]
    [SuppressMessage("Reliability", "CA2254:Template should be a static expression", Justification = "Linux paths make no sence to even begin. Maybe some day.")]
    class Helpers
    {
        //Private static
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("WelbetoToolbox - Server Rules");

        //Methods
        public static void ShowPrompt(User user)
        {
            if (!HasAcceptedRules(user))
            {
                // The 8-second sleep blocks the calling thread, which is why Relays runs this
                // method through Task.Run.
                Thread.Sleep(8000);
                ChatManager.ServerMessageToPlayerLocStr(RulesDirector.RulesNotification, user, DefaultChatTags.Secondary, MessageCategory.Misc);
            }
        }

        /// <summary>
        /// This is a linear Contains over the stored list of user ids.
        /// </summary>
        public static bool HasAcceptedRules(User user)
        { return RulesDirector.UsersAccepted.ListUsers.Contains(user.Id); }

        /// <summary>
        /// An action matches only when its exact runtime type is in Config.blockables.
        /// </summary>
        public static bool IsOneOfBlockables(GameAction action)
        { return Config.blockables.Contains(action.GetType()); }

        public static bool ShouldPrevent(Config config, GameAction action, User user)
        {
            bool accepted = HasAcceptedRules(user);
            bool rulesEnabled = config.RulesEnabled;
            bool preventChopping = config.PreventChopping;
            bool preventMining = config.PreventMining;
            bool preventClaiming = config.PreventClaiming;
            bool preventLittering = config.PreventLittering;

            // Disabled rules return false before any flag is read, and a user who has accepted is
            // never blocked.
            if (!rulesEnabled) { return false; }

            if (!accepted)
            {
                if (preventChopping && action is ChopTree) { return true; }
                if (preventMining && action is DigOrMine) { return true; }
                if (preventClaiming && action is ClaimOrUnclaimProperty)
                {
                    // Claiming is allowed only when AllowStarterCamp is on and the selected
                    // toolbar item is a StarterCampItem. For example, claiming with a starter camp
                    // selected passes, while claiming with any other item, or nothing, selected is
                    // denied.
                    if (config.AllowStarterCamp && user.Inventory.Toolbar.SelectedItem != null && user.Inventory.Toolbar.SelectedItem is StarterCampItem)
                    { return false; }
                    return true;
                }
                if (preventLittering && action is DropGarbage) { return true; }
                else { return false; }
            }
            else
            {
                return false;
            }
        }

        public static void CoreCorrectVersion(Version requiredVersion)
        {
            // Takes the first loaded assembly whose full name begins with welbeto-core. If none is
            // loaded, the method returns without any check.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("welbeto-core"));
            if (assembly is not null)
            {
                var assemblyVersion = assembly.GetName().Version;
                if (assemblyVersion >= requiredVersion) { return; }

                logger.Error("This module requires welbeto-core version: " + requiredVersion.ToString() + ". Update welbeto-core module and restart your server.");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine();
                Console.WriteLine("[WelbetoToolbox]: FATAL ERROR! Module requires welbeto-core version: " + requiredVersion.ToString() + "! Update WelbetoToolbox core module to required version and restart your server.");
                // The pause keeps the red console message visible before FailFast ends the process
                // at once, without running finally blocks or shutdown handlers.
                Thread.Sleep(3000);
                Console.ResetColor();
                Environment.FailFast(null);
            }
        }

        //confirm prompt
        public static void ConfirmBoxStatic(User targetUser, FormattableString msg)
        {
            // Sends the PopupConfirmBox RPC with the localized message and returns without waiting
            // for, or handling, the player's answer.
            targetUser.Client.RPC("PopupConfirmBox", targetUser.Client, Localizer.Do(msg));
        }
    }
}

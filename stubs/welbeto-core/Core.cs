// Replacement for welbeto-core, the maker's core module that this module requires: not the maker's module.
// Messages to players go through the game server's chat; console lines go to standard output.
using System;
using System.Linq;
using System.Threading.Tasks;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Shared.Localization;
using Eco.Shared.Services;

namespace Eco.Welbeto
{
    public static class Defaults
    {
        /// <summary>Relative, so it is the Configs folder under the server's working directory.</summary>
        public static readonly string configsPath = "Configs";
    }

    public static class Log
    {
        public static void LogMe(string message) => Console.WriteLine("[WelbetoToolbox] " + message);
    }

    public static class Errors
    {
        public static void Error(User user, string identifier, string message, string exceptionMessage = null)
        {
            user.Player?.Error(Localizer.DoStr($"{identifier}: {message}"));
            if (exceptionMessage != null) ErrorConsole(message, identifier, exceptionMessage);
        }

        public static void ErrorSavingData(User user, string identifier) => Error(user, identifier, "Unable to save data.");

        public static void ErrorUnableModule(User user, string identifier, bool enable, string moduleName, Exception ex)
            => Error(user, identifier, $"Unable to {(enable ? "enable" : "disable")} {moduleName} module.", ex.Message);

        public static void ErrorConsole(string message, string exceptionMessage = null) => ErrorConsole(message, null, exceptionMessage);

        public static void ErrorConsole(string message, string identifier, string exceptionMessage)
            => Log.LogMe("ERROR " + string.Join(" ", new[] { identifier, message, exceptionMessage }.Where(s => !string.IsNullOrEmpty(s))));
    }

    public static class Helpers
    {
        public static class Chat
        {
            public static void SendPlayerConf(User user, string message) => SendPlayerConf(false, user, message);

            /// <summary>A secondary message is sent under the secondary chat tag, as notifications are.</summary>
            public static void SendPlayerConf(bool secondary, User user, string message)
                => ChatManager.ServerMessageToPlayerLocStr(message, user, secondary ? DefaultChatTags.Secondary : DefaultChatTags.General, MessageCategory.Misc);

            public static void SendPlayerConfModuleStatus(User user, string moduleName, bool enabled)
                => SendPlayerConf(user, $"{moduleName} module is now {(enabled ? "enabled" : "disabled")}.");

            public static void SendPlayerConfProperty(User user, string property, bool value)
                => SendPlayerConf(user, $"{property} is now {value}.");

            public static void SendPlayerConfPropertySet(User user, string property, string value)
                => SendPlayerConf(user, $"{property} has been set to: {value}");

            /// <summary>Sends the message to every online player.</summary>
            public static void SendAllConf(string message)
            {
                foreach (var user in UserManager.Users.ToList().Where(Player.IsOnline)) SendPlayerConf(user, message);
            }
        }

        public static class Textual
        {
            public static LocString Localize(string text) => Localizer.DoStr(text);
            public static string LocalizeStr(string text) => Localizer.DoStr(text).ToString();
            public static string LocalizeFormat(string format, params object[] args) => string.Format(format, args);
            public static void WriteLine(string text) => Log.LogMe(text);
        }

        public static class Display
        {
            /// <summary>The second column follows the first after the given number of tabs.</summary>
            public static string TextDisplayColumn(string column1, int tabs, string column2) => column1 + new string('\t', tabs) + column2;
        }

        public static class Player
        {
            public static bool IsOnline(User user) => user.Player != null;
        }

        public static class Awaitable
        {
            /// <summary>Asks the player yes or no and gives the answer.</summary>
            public static Task<bool> ConfirmBoxAsync(User user, FormattableString message) => user.Player.ConfirmBoxAsync(Localizer.Do(message));
        }
    }
}

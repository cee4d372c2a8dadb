using System;
using System.IO;
using Eco.Core.Plugins;
using Eco.Gameplay.Auth;
using Newtonsoft.Json;

namespace Eco.Welbeto.Rules
{
    /// <summary>
    /// The module's start class. The host calls Initialize once; the module's state lives in the
    /// static members below, read and written by the commands, relays and the auth provider.
    /// </summary>
    public class RulesDirector : IInitializablePlugin
    {
        //Readonly static
        public static readonly Version requiredCoreVersion = new(1, 0, 0);
        public static readonly object configSaveLock = Config.configSaveLock;

        //Properties
        public static Config RulesConfig { get; set; } = new();
        public static Entities.AcceptanceStorage UsersAccepted { get; set; } = new();
        public static string RulesText { get; private set; }
        public static string ConfirmMessage { get; private set; }
        public static string RulesDeny { get; private set; }
        public static string RulesNotification { get; private set; }

        public void Initialize()
        {
            Helpers.CoreCorrectVersion(requiredCoreVersion);
            // The Internal folder lies inside the configs folder, so both are created here.
            Directory.CreateDirectory(Config.configAcceptancesPath);
            RulesConfig = LoadConfig();
            Config.textualResourcesList.ForEach(x => _ = LoadAssignTextuals(x));
            UsersAccepted = LoadJson(Config.configAcceptancesFullPath, new Entities.AcceptanceStorage());
            try { Relays.RegisterListeners(); }
            catch (Exception ex) { Errors.ErrorConsoleUnableChatListener(ex); }
            AuthManager.Current = new AuthProvider();
            Log.LogMe(Welbeto.Helpers.Textual.LocalizeFormat("{0} module started.", Config.moduleName));
        }

        public static Config LoadConfig() => LoadJson(Config.configFullNamePath, new Config());

        public static void SaveConfig() => WriteJson(Config.configFullNamePath, RulesConfig);

        public static void CommitAcceptanceStorage(Entities.AcceptanceStorage storage) => WriteJson(Config.configAcceptancesFullPath, storage);

        /// <summary>
        /// Reads the text from its file, or writes the default text into a new file when it is
        /// missing, then assigns it to the member that its Id names.
        /// </summary>
        public static string LoadAssignTextuals(Entities.TextualResource textual)
        {
            string text = textual.Resource;
            if (File.Exists(textual.NameFullPath)) { text = File.ReadAllText(textual.NameFullPath); }
            else { File.WriteAllText(textual.NameFullPath, text); }
            switch (textual.Id)
            {
                case Entities.TextualType.rules: RulesText = text; break;
                case Entities.TextualType.confirm: ConfirmMessage = text; break;
                case Entities.TextualType.deny: RulesDeny = text; break;
                case Entities.TextualType.notification: RulesNotification = text; break;
            }
            return text;
        }

        /// <summary>Reads the file, or writes the default into a new file when it is missing.</summary>
        private static T LoadJson<T>(string path, T defaultValue)
        {
            if (!File.Exists(path)) { WriteJson(path, defaultValue); return defaultValue; }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        private static void WriteJson(string path, object value) => File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
    }
}

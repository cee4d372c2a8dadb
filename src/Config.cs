/*
 * Holds the module's file names and paths, the embedded default texts, the game action types the
 * module can block, and the persisted settings with their defaults. Constants are joined into full
 * names, then into paths under Defaults.configsPath, with acceptance storage in an Internal
 * subfolder. Commands edit the instance properties through RulesDirector.RulesConfig, and
 * Helpers.ShouldPrevent reads them.
 */
using System.Collections.Generic;
using System.IO;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Items;
using Eco.Mods.TechTree;


namespace Eco.Welbeto.Rules
{
    /// <summary>
    /// Implementing IGroupAuthorizable exposes Identifier and Permit to the group framework.
    /// </summary>
    public class Config : IGroupAuthorizable
    {
        //Constants
        public const string moduleName = "Server Rules";
        /// <summary>
        /// Each file name is split into a base name and an extension. Changing either changes the
        /// path that the module reads and writes.
        /// </summary>
        public const string configFileName = "ServerRules";
        public const string configFileType = ".json";
        public const string txtConfirmFileName = "RulesConfirmMessage";
        public const string txtDenyFileName = "RulesDenyMessage";
        public const string txtNotificationFileName = "RulesNotification";
        public const string txtRulesFileName = "Rules";
        public const string txtConfirmFileType = ".txt";
        public const string txtRulesFileType = ".txt";
        public const string txtDenyFileType = ".txt";
        public const string txtNotificationFileType = ".txt";
        public const string configAcceptancesFileName = "AcceptanceStorage";
        public const string configAcceptancesFileType = ".json";

        //Readonly static
        public static readonly string configFullName = configFileName + configFileType;
        public static readonly string txtConfirmFullName = txtConfirmFileName + txtConfirmFileType;
        public static readonly string txtDenyFullName = txtDenyFileName + txtDenyFileType;
        public static readonly string txtNotificationFullName = txtNotificationFileName + txtNotificationFileType;
        public static readonly string txtRulesFullName = txtRulesFileName + txtRulesFileType;
        public static readonly string configAcceptancesFullName = configAcceptancesFileName + configAcceptancesFileType;
        /// <summary>
        /// For example, with configsPath Configs and / as separator, this yields
        /// Configs/ServerRules.json.
        /// </summary>
        public static readonly string configFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + configFullName;
        public static readonly string confirmFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + txtConfirmFullName;
        public static readonly string rulesFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + txtRulesFullName;
        public static readonly string rulesDenyFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + txtDenyFullName;
        public static readonly string rulesNotificationFullNamePath = Defaults.configsPath + Path.DirectorySeparatorChar + txtNotificationFullName;
        public static readonly string configAcceptancesPath = Defaults.configsPath + Path.DirectorySeparatorChar + "Internal";
        /// <summary>
        /// Acceptance storage sits one level deeper, for example
        /// Configs/Internal/AcceptanceStorage.json.
        /// </summary>
        public static readonly string configAcceptancesFullPath = configAcceptancesPath + Path.DirectorySeparatorChar + configAcceptancesFullName;
        /// <summary>
        /// Each entry pairs a file on disk with the embedded default text used for that resource.
        /// </summary>
        public static List<Entities.TextualResource> textualResourcesList = new()
        {
            new Entities.TextualResource() {NameFullPath = confirmFullNamePath, Resource = Properties.Resources.RulesConfirmMessage, Id = Entities.TextualType.confirm, ShortName = "RulesConfirmMessage"},
            new Entities.TextualResource() {NameFullPath = rulesFullNamePath, Resource = Properties.Resources.Rules, Id = Entities.TextualType.rules, ShortName = "Rules"},
            new Entities.TextualResource() {NameFullPath = rulesDenyFullNamePath, Resource = Properties.Resources.RulesDenyMessage, Id = Entities.TextualType.deny, ShortName = "RulesDenyMessage"},
            new Entities.TextualResource() {NameFullPath = rulesNotificationFullNamePath, Resource = Properties.Resources.RulesNotification, Id = Entities.TextualType.notification, ShortName = "RulesNotification"},
        };
        /// <summary>
        /// Helpers.IsOneOfBlockables tests exact runtime types, so subclasses of these actions do
        /// not match.
        /// </summary>
        public static readonly List<System.Type> blockables = new() { typeof(ChopTree), typeof(DigOrMine), typeof(DropGarbage), typeof(ClaimOrUnclaimProperty) };
        /// <summary>
        /// WelbetoRulesPrevent reads these strings by position and validates input against their
        /// values. Their order differs from blockables, and no shown code pairs the two lists by
        /// index.
        /// </summary>
        public static readonly List<string> blockablesStrings = new() { "chopping", "mining", "claiming", "littering" };
        public static readonly object configSaveLock = new();

        //Properties
        public bool PreventClaiming { get; set; } = false;
        /// <summary>
        /// All Prevent flags default to false, so a fresh config blocks nothing until an admin
        /// enables them.
        /// </summary>
        public bool PreventChopping { get; set; } = false;
        public bool PreventMining { get; set; } = false;
        public bool PreventLittering { get; set; } = false;
        public bool PasswordEnabled { get; set; } = false;
        /// <summary>
        /// Defaults to true, so the login prompt and acceptance are active from the start, though
        /// nothing is blocked until a Prevent flag is set.
        /// </summary>
        public bool RulesEnabled { get; set; } = true;
        public string Info1 { get; set; } = "WelbetoToolbox Light: Rules settings.";
        /// <summary>
        /// Lets a player who has not accepted claim land while a StarterCampItem is selected, even
        /// with PreventClaiming on.
        /// </summary>
        public bool AllowStarterCamp { get; set; } = true;
        /// <summary>
        /// This is compared ignoring case in rules-accept and is checked only while PasswordEnabled
        /// is true.
        /// </summary>
        public string Password { get; set; } = "someSecretPassword";
        /// <summary>
        /// When true, every successful acceptance is announced in chat to all players.
        /// </summary>
        public bool InformEveryone { get; set; } = true;
        public string RulesWindowTitle { get; set; } = "Server Rules";
        public string Identifier => "WelbetoToolbox-Rules";
        #region Interfaces
        /// <summary>
        /// Permit returns true for every user it is asked about.
        /// </summary>
        public bool Permit(SimpleGroupUser user)
        {
            return true;
        }
        #endregion
    }
}

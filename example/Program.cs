// The host's part, for running the module by hand: starts the module as the game server does, in the
// current working folder, then reads logins, chat commands and player actions from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Eco.Core.Plugins;
using Eco.Gameplay.Auth;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Mods.TechTree;

// Loads the ServerRules assembly by name. Every type in it that implements IInitializablePlugin is
// created with its parameterless constructor and started. The auth provider is installed in this
// step, so it must finish before any action line reaches AuthManager.Current.
var module = Assembly.Load("ServerRules");
foreach (var start in module.GetTypes().Where(t => typeof(IInitializablePlugin).IsAssignableFrom(t)))
    ((IInitializablePlugin)Activator.CreateInstance(start)).Initialize();

// The commands are the public static methods of IChatCommandHandler types that carry either chat
// attribute. The list is built once, and RunCommand uses it both to find a command and to list a
// command's subcommands.
var commands = module.GetTypes().Where(t => typeof(IChatCommandHandler).IsAssignableFrom(t))
    .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
    .Where(m => m.GetCustomAttribute<ChatCommandAttribute>() != null || m.GetCustomAttribute<ChatSubCommandAttribute>() != null)
    .ToList();
// Each action word maps to a factory, so every action line gets a new action object and no Citizen
// or other setting carries over from an earlier line.
var actions = new Dictionary<string, Func<PlayerAction>>
{
    ["chop"] = () => new ChopTree(), ["mine"] = () => new DigOrMine(), ["claim"] = () => new ClaimOrUnclaimProperty(), ["litter"] = () => new DropGarbage(),
};

string line;
// The loop runs until standard input ends, when ReadLine gives null.
while ((line = Console.ReadLine()) != null)
{
    // The line splits into at most two parts: the first word, and the rest kept whole. For
    // example, "Ann /rules show, yes" gives ["Ann", "/rules show, yes"].
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // A bare "login" with no name fails this test. It then falls through and is looked up as a
    // user named "login".
    if (words[0] == "login" && words.Length == 2)
    {
        var login = words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A known user is logged in again with a new Player. The admin word only matters when the
        // user is first created, so "login Ann admin" does not make an existing Ann an admin.
        UserManager.Login(FindUser(login[0]) ?? UserManager.CreateUser(login[0], login.Skip(1).FirstOrDefault() == "admin"));
        continue;
    }
    var user = FindUser(words[0]);
    var rest = words.Length > 1 ? words[1].Trim() : "";
    // This branch covers names never logged in as well as users with no Player.
    if (user?.Player == null) Console.WriteLine($"No player {words[0]} is logged in.");
    else if (rest.StartsWith('/')) await RunCommand(user, rest[1..]);
    else if (actions.TryGetValue(rest.Split(' ')[0], out var makeAction))
    {
        var action = makeAction();
        action.Citizen = user;
        // The action is looked up by the first word of the rest, so "claim camp" finds "claim". A
        // trailing " camp" puts a starter camp item in the toolbar, and any other line clears the
        // selection. The selection stays on the user afterwards.
        user.Inventory.Toolbar.SelectedItem = rest.EndsWith(" camp") ? new StarterCampItem() : null;
        var result = AuthManager.Current.CanPerform(action);
        Console.WriteLine(result.Success ? $"[{user.Name}] {rest}: allowed" : $"[{user.Name}] {rest}: refused: {result.Message}");
    }
    else Console.WriteLine("Unknown line. Use: login NAME [admin] | NAME /COMMAND ARG, ARG | NAME chop|mine|claim [camp]|litter");
}

// Names match without regard to case. If two users share a name, the first one in the list wins.
static User FindUser(string name) => UserManager.Users.FirstOrDefault(u => u.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

async Task RunCommand(User user, string text)
{
    // The text splits at its first space into the command name and its argument text.
    var parts = text.Split(' ', 2);
    // A subcommand is matched by its shortcut and a top-level command by its name, without regard
    // to case. The first match in the list is used.
    var command = commands.FirstOrDefault(m => parts[0].Equals(
        m.GetCustomAttribute<ChatSubCommandAttribute>()?.Shortcut ?? m.GetCustomAttribute<ChatCommandAttribute>().Name, StringComparison.OrdinalIgnoreCase));
    if (command == null) { Console.WriteLine($"[{user.Name}] error: Unknown command /{parts[0]}."); return; }
    var level = command.GetCustomAttribute<ChatSubCommandAttribute>()?.AuthLevel ?? command.GetCustomAttribute<ChatCommandAttribute>().AuthLevel;
    if (level == ChatAuthorizationLevel.Admin && !user.IsAdmin) { Console.WriteLine($"[{user.Name}] error: /{parts[0]} is for admins only."); return; }

    // Arguments are separated by commas and trimmed. For example, "a, b" gives ["a","b"], while
    // empty or blank text gives no arguments.
    var args = parts.Length > 1 && parts[1].Trim() != "" ? parts[1].Split(',').Select(a => a.Trim()).ToArray() : Array.Empty<string>();
    var parameters = command.GetParameters();
    var values = new List<object>();
    foreach (var parameter in parameters)
    {
        // When the first parameter is a User, that slot in values holds the user rather than an
        // argument, so the argument index is one less. For (User, string, bool), the string reads
        // args[0] and the bool reads args[1].
        int index = values.Count - (parameters[0].ParameterType == typeof(User) ? 1 : 0);
        // A bool argument that does not parse matches no later branch and ends in the "needs"
        // error. Parameters of any type other than User, bool or string can only be filled from
        // their default once the arguments run out.
        if (parameter.ParameterType == typeof(User)) values.Add(user);
        else if (index < args.Length && parameter.ParameterType == typeof(bool) && bool.TryParse(args[index], out bool flag)) values.Add(flag);
        else if (index < args.Length && parameter.ParameterType == typeof(string)) values.Add(args[index]);
        else if (index >= args.Length && parameter.IsOptional) values.Add(parameter.DefaultValue);
        else { Console.WriteLine($"[{user.Name}] error: /{parts[0]} needs {parameter.Name} ({parameter.ParameterType.Name})."); return; }
    }
    // A method that returns a Task is awaited. An exception thrown inside the reflective call
    // arrives wrapped, so the inner exception's message is printed.
    try { if (command.Invoke(null, values.ToArray()) is Task task) await task; }
    catch (TargetInvocationException ex) { Console.WriteLine($"[{user.Name}] error: /{parts[0]} failed: {ex.InnerException?.Message}"); }

    // After a top-level command runs, even one that failed, its help text is printed along with
    // its subcommands. Subcommands print no listing.
    var parent = command.GetCustomAttribute<ChatCommandAttribute>();
    if (parent != null)
    {
        Console.WriteLine($"[{user.Name}] /{parent.Name}: {parent.HelpText}");
        // Subcommands are chosen by an exact, case-sensitive match of Parent to the command's
        // name.
        foreach (var sub in commands.Select(m => m.GetCustomAttribute<ChatSubCommandAttribute>()).Where(a => a?.Parent == parent.Name))
            Console.WriteLine($"[{user.Name}]   /{sub.Shortcut} - {sub.HelpText}");
    }
}

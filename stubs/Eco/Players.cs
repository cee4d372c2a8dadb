// Stand-in for the game server's players, users and chat: not the real host.
// What a player is shown goes to standard output with the player's name; a confirm box reads yes or no from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eco.Shared.Utils;
using Eco.Gameplay.Aliases;
using Eco.Gameplay.Items;
using Eco.Shared.Localization;
using Eco.Shared.Networking;
using Eco.Shared.Services;

namespace Eco.Gameplay.Players
{
    public class User : IAlias
    {
        public int Id { get; }
        public string Name { get; }
        public bool IsAdmin { get; }
        /// <summary>The player's session while logged in; null while offline.</summary>
        public Player Player { get; internal set; }
        public Inventory Inventory { get; } = new();
        public Client Client { get; }
        public bool DevToolSelected { get; set; }
        public string MarkedUpName => Name;

        public User(int id, string name, bool isAdmin)
        {
            Id = id; Name = name; IsAdmin = isAdmin; Client = new Client(this);
        }

        public bool Contains(IAlias alias) => alias == this;
        public override string ToString() => Name;
    }

    public class Player
    {
        public User User { get; }
        public Player(User user) { User = user; }

        public void OpenCustomPanel(string title, string body, string id) => Show($"panel \"{title}\":{Environment.NewLine}{body}");
        public void OkBox(LocString message) => Show($"ok box: {message}");
        public void Error(LocString message) => Show($"error: {message}");

        /// <summary>Shows the question and takes the player's answer from the next line of standard input.</summary>
        public Task<bool> ConfirmBoxAsync(LocString message)
        {
            // The stub blocks on the next line of standard input, where the game shows a dialog on
            // the player's client. Any answer other than "yes", including the end of input, counts
            // as no.
            Show($"confirm box (yes/no): {message}");
            string answer = Console.ReadLine();
            return Task.FromResult(string.Equals(answer?.Trim(), "yes", StringComparison.OrdinalIgnoreCase));
        }

        private void Show(string text) => Console.WriteLine($"[{User.Name}] {text}");
    }

    public static class UserManager
    {
        public static List<User> Users { get; } = new();
        public static ThreadSafeAction<User> OnUserLoggedIn { get; } = new();

        /// <summary>Makes a user with the next free id.</summary>
        public static User CreateUser(string name, bool isAdmin = false)
        {
            lock (Users)
            {
                var user = new User(Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1, name, isAdmin);
                Users.Add(user);
                return user;
            }
        }

        public static void Login(User user)
        {
            user.Player = new Player(user);
            OnUserLoggedIn.Invoke(user);
        }
    }
}

namespace Eco.Gameplay.Systems.Chat
{
    using Eco.Gameplay.Players;

    public static class ChatManager
    {
        public static void ServerMessageToPlayerLocStr(string message, User user, DefaultChatTags tag, MessageCategory category)
            => Console.WriteLine($"[{user.Name}] chat ({tag}): {message}");
    }

    /// <summary>Marks a class whose static methods are chat commands.</summary>
    public interface IChatCommandHandler { }

    public enum ChatAuthorizationLevel { User, Admin }

    [AttributeUsage(AttributeTargets.Method)]
    public class ChatCommandAttribute : Attribute
    {
        public string Name { get; }
        public string HelpText { get; }
        public ChatAuthorizationLevel AuthLevel { get; }

        public ChatCommandAttribute(string name, string helpText, ChatAuthorizationLevel authLevel)
        { Name = name; HelpText = helpText; AuthLevel = authLevel; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ChatSubCommandAttribute : Attribute
    {
        public string Parent { get; }
        public string HelpText { get; }
        public string Shortcut { get; }
        public ChatAuthorizationLevel AuthLevel { get; }

        public ChatSubCommandAttribute(string parent, string helpText, string shortcut, ChatAuthorizationLevel authLevel)
        { Parent = parent; HelpText = helpText; Shortcut = shortcut; AuthLevel = authLevel; }
    }
}

namespace Eco.Gameplay.Systems.TextLinks
{
    using Eco.Gameplay.Players;

    public static class TextLinkExtensions
    {
        /// <summary>
        /// The stub gives the plain name, where the game's UILink gives a clickable link markup.
        /// </summary>
        public static string UILink(this User user) => user.Name;
    }
}

namespace Eco.Gameplay.Items
{
    public class Item { }

    public class Inventory
    {
        public Toolbar Toolbar { get; } = new();
    }

    public class Toolbar
    {
        public Item SelectedItem { get; set; }
    }
}

namespace Eco.Mods.TechTree
{
    using Eco.Gameplay.Items;

    public class StarterCampItem : Item { }
}

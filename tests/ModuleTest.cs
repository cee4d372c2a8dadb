using System;
using System.IO;
using System.Threading;
using Eco.Gameplay.Players;
using Eco.Gameplay.Property;
using Eco.Welbeto.Rules;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the module as the host does, in a fresh working folder, with the console captured
    /// and a fresh world. The module keeps static state, so the tests run one at a time.
    /// </summary>
    public abstract class ModuleTest : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rules-test-" + Guid.NewGuid());
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        private readonly TextWriter previousOut = Console.Out;
        private readonly StringWriter output = new();

        // Each login prompt sleeps on a pool thread, so the pool is widened for the prompts not to
        // queue behind each other.
        static ModuleTest() => ThreadPool.SetMinThreads(64, 64);

        protected ModuleTest()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
            UserManager.Users.Clear();
            UserManager.OnUserLoggedIn.Clear();
            PropertyManager.Plots.Clear();
            Start();
        }

        protected static void Start() => new RulesDirector().Initialize();

        protected string Output => output.ToString();

        protected static Config SavedConfig => JsonConvert.DeserializeObject<Config>(File.ReadAllText(Config.configFullNamePath));

        protected static User Login(string name, bool admin = false)
        {
            var user = UserManager.CreateUser(name, admin);
            UserManager.Login(user);
            return user;
        }

        protected static void Answer(string line) => Console.SetIn(new StringReader(line + Environment.NewLine));

        public void Dispose()
        {
            Console.SetOut(previousOut);
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(folder, true);
        }
    }
}

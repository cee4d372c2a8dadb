/*
 * Hooks a login handler that, while rules are enabled, starts Helpers.ShowPrompt for each logging
 * user on a background task. Errors during registration are caught and written to the console.
 */
using System;
using System.Threading.Tasks;
using Eco.Gameplay.Players;
using Eco.Core.Utils;

namespace Eco.Welbeto.Rules
{
    class Relays
    {
        public static void RegisterListeners()
        {

            //Register now and here to control the order.
            try { UserManager.OnUserLoggedIn.Add(currentLoggingUser => //user.login
            {
                if (RulesDirector.RulesConfig.RulesEnabled)
                {
                    // Task.Run keeps ShowPrompt's eight-second delay off the login callback, and
                    // the returned task is discarded.
                    if (currentLoggingUser is not null) { _ = Task.Run(() => Helpers.ShowPrompt(currentLoggingUser)); }
                    else { Welbeto.Errors.ErrorConsole(Welbeto.Helpers.Textual.LocalizeStr("Unable to send rules prompt. Logging user was null.")); }
                }
            }); }
            catch (Exception ex) { Welbeto.Errors.ErrorConsole("Unable to register OnLogin Rules prompt.", ex.Message); }
        }
    }
}

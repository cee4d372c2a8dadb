/*
 * Formats a console error for a failed chat listener registration, naming this module and the
 * exception message.
 */
using Eco.Gameplay.Players;
using System;


namespace Eco.Welbeto.Rules
{
    class Errors
    {
        public static void ErrorConsoleUnableChatListener(Exception ex)
        {
            Welbeto.Errors.ErrorConsole(Welbeto.Helpers.Textual.LocalizeFormat("Unable to add {0} listener.", Config.moduleName), null, ex.Message);
        }
    }
}

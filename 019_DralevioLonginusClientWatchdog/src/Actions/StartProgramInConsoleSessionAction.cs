/*
 * Variant of the start-program action that launches the configured program only while a console
 * session is active, asking a k_ConsoleSessionIsActiveAction built from the injected
 * terminal-session helper.
 */
using Microsoft;
using NLog;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class StartProgramInConsoleSessionAction : k_StartProgramAction
    {
        private static readonly Logger Log = LogManager.GetLogger("Watchdog.StartProgramInConsoleSession");
        protected k_ConsoleSessionIsActiveAction consoleSessionAction;

        /// <summary>
        /// Hides the base ActionId with its own value, so each class reports its own id.
        /// </summary>
        public new static string ActionId => "StartProgramInConsoleSession";

        public StartProgramInConsoleSessionAction(IProcessHelper processHelper, ITerminalSessionHelper terminalSessionHelper)
            : base (processHelper)
        {
            Requires.NotNull(terminalSessionHelper, nameof(terminalSessionHelper));
            this.consoleSessionAction = new k_ConsoleSessionIsActiveAction(terminalSessionHelper);
        }
       
        public override bool Execute()
        {
            if (consoleSessionAction.Execute())
            {
                Log.Trace("Found a console session, starting \"{0}\" for rule \"{1}\".", mk_StartInfo.FileName, SafeRuleName);
                return base.Execute();
            }
            Log.Trace("Could not find a console session. Don't start \"{0}\" for rule \"{1}\".", mk_StartInfo.FileName, SafeRuleName);
            // Without a console session the program is not started and the action counts as
            // failed.
            return false;
        }
    }
}

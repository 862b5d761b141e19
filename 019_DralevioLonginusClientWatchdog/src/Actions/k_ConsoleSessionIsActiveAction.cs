/*
 * Reports whether the physical console session is active by asking the terminal session helper,
 * and treats any failure of that query as false. It needs no configuration arguments, so it counts
 * as initialized as soon as it is constructed.
 */
using Dralevio.Framework.Diagnostic;
using GarmeVan.Remote.Client;
using System;


namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_ConsoleSessionIsActiveAction : k_ActionBase
    {
        private static readonly ILogger Log = LoggerFactory.Default.Create("Watchdog.ConsoleSessionIsActiveAction");

        private readonly ITerminalSessionHelper terminalSessionHelper;

        //
        // Construction
        //

        public k_ConsoleSessionIsActiveAction(ITerminalSessionHelper terminalSessionHelper)
        {
            // The helper is required because Execute calls it without a null check.
            Microsoft.Requires.NotNull(terminalSessionHelper, "terminalSessionHelper");

            IsInitialized = true;
            this.terminalSessionHelper = terminalSessionHelper;
        }

        //
        // Overrides from class k_ActionBase
        //

        public override bool Execute()
        {
            try
            {
                return terminalSessionHelper.IsPhysicalConsoleActive();
            }
            catch (Exception ex)
            {
                // Failures are logged only at trace level and turn into a false result instead of
                // propagating.
                Log.Trace(ex, "Execute: failed to get state of the console session. Exception: " + ex.Message);
                return false;
            }
        }
    } // class k_ConsoleSessionIsActiveAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions

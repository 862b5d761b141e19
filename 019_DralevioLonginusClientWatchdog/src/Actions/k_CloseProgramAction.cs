using System;
using System.Diagnostics;
using System.Threading;
using NLog;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_CloseProgramAction : k_ActionBase
    {
        private static NLog.Logger Log = NLog.LogManager.GetLogger("Watchdog.CloseProgramAction");

        public static string ms_ActionId = "CloseProgram";

        public k_CloseProgramAction()
        {
            IsInitialized = true;
        }

        public override bool Execute()
        {
            if (Rule.ProcessCount == 0)
            {
                return false;
            }

            // We can use both, CloseMainWindow and Kill, here. But there might be an error dialog or the like
            // open and then CloseMainWindow will not succeed. Hiding such windows is intrusive. Removing
            // or closing them might interfere with the usual business logic.
            // If we do not find a window for the process (yet? after a while?) we should kill the process and
            // try again later. Starting the program later will read the data by the application probably anyway.
            bool lb_TryCloseMainWindow = false;
            foreach ( Process lk_Process in Rule.Processes )
            {
                try
                {
                    if ( !lk_Process.HasExited && lk_Process.CloseMainWindow())
                    {
                        lb_TryCloseMainWindow = true;
                    }
                }
                catch
                {
                }
            }

            if ( lb_TryCloseMainWindow )
            {
                Thread.Sleep(5000);
            }

            // Kill all processes in the Rule's process list.
            bool lb_AllKilled = true;
            foreach ( Process lk_Process in Rule.Processes )
            {
                try
                {
                    if ( !lk_Process.HasExited )
                    {
                        lk_Process.Kill();
                        lk_Process.WaitForExit( 60 * 1000 );
                    }
                }
                catch ( Exception ex )
                {
                    lb_AllKilled = false;
                    Log.Warn("Could not kill process for rule \"{0}\": {1}", SafeRuleName, ex.Message);
                }
            }

            if ( !lb_AllKilled )
            {
                return false;
            }

            //
            // Drop the processes
            Rule.ClearProcesses();

            //
            // Log operation
            Log.Trace("Closed all processes for rule \"{0}\".", SafeRuleName);

            return true;
        }
    }
}

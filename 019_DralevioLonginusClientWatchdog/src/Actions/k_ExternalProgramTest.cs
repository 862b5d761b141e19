/*
 * Runs an external program with no visible window and judges it by its exit code. If ErrorCode is
 * configured, any exit code other than that value counts as success; if SuccessCode is configured,
 * only that exact value counts as success. The program gets 30 seconds; after that it is killed
 * and Execute throws. Exactly one of the two codes may be set, which both Initialize overloads
 * check.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_ExternalProgramTest : k_ActionBase
    {
        public static string ms_ActionId = "ExternalProgramTest";
        
        string ms_FileName;
        string ms_WorkingDirectory;
        string ms_Arguments;

        /// <summary>
        /// At most one of these two fields is non-null, and ErrorCode takes precedence in Execute.
        /// </summary>
        int?   mi_ErrorCode;
        int?   mi_SuccessCode;

        public k_ExternalProgramTest()
        {
        }

        public void Initialize(IDictionary<string, string> ak_Arguments, string as_FileName, string as_WorkingDirectory, string as_Arguments, int? ai_ErrorCode, int? ai_SuccessCode)
        {
            // Callers must also pass at least one code, since Execute reads SuccessCode.Value when
            // ErrorCode is null.
            if (ai_ErrorCode != null && ai_SuccessCode != null)
            {
                throw new ArgumentException("Arguments ai_ErrorCode and ai_SuccessCode set, but only one may be set.");
            }

            base.Initialize(ak_Arguments);
            ms_FileName = as_FileName;
            ms_WorkingDirectory = as_WorkingDirectory;
            ms_Arguments = as_Arguments;
            mi_ErrorCode = ai_ErrorCode;
            mi_SuccessCode = ai_SuccessCode;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            System.Diagnostics.ProcessStartInfo lr_ProcessInfo = new System.Diagnostics.ProcessStartInfo(ms_FileName, ms_Arguments);
            lr_ProcessInfo.WorkingDirectory = ms_WorkingDirectory;

            // prevent starting up any visible windows
            lr_ProcessInfo.CreateNoWindow = true;
            lr_ProcessInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            // The using block disposes the Process handle on every path, including the timeout
            // throw.
            using (System.Diagnostics.Process lr_Process = System.Diagnostics.Process.Start(lr_ProcessInfo))
            {
                // Waits at most 30 seconds; this blocks the calling thread for that long.
                if (!lr_Process.WaitForExit(30000))
                {
                    try
                    {
                        // The program can exit between the timeout and Kill; that case raises
                        // InvalidOperationException, which is ignored.
                        lr_Process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // process has already exited
                    }
                    // The exception is not caught here, so a timeout reaches the caller of Execute
                    // instead of yielding false.
                    throw new Exception("External program timed out.");
                }

                if (mi_ErrorCode != null)
                {
                    // With ErrorCode 1, exit codes 0 and 2 give true and exit code 1 gives false.
                    return lr_Process.ExitCode != mi_ErrorCode.Value;
                }
                else
                {
                    // With SuccessCode 0, only exit code 0 gives true.
                    return lr_Process.ExitCode == mi_SuccessCode.Value;
                }
            }
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            string ls_FileName;
            if (!ak_Arguments.TryGetValue("FileName", out ls_FileName))
            {
                throw new ArgumentException("Argument \"FileName\" is missing");
            }
            // TryGetValue sets the out value to null when the key is missing, so an absent
            // WorkingDirectory ends up null, not empty.
            string ls_WorkingDirectory = string.Empty;
            ak_Arguments.TryGetValue("WorkingDirectory", out ls_WorkingDirectory);

            string ls_Arguments = string.Empty;
            // As above, an absent "Arguments" key leaves null.
            ak_Arguments.TryGetValue("Arguments", out ls_Arguments);

            string ls_ErrorCode;
            string ls_SuccessCode;
            // The single & evaluates both lookups, so both out variables are always assigned
            // before the following checks read them.
            if (!ak_Arguments.TryGetValue("ErrorCode", out ls_ErrorCode) &
                !ak_Arguments.TryGetValue("SuccessCode", out ls_SuccessCode))
            {
                throw new ArgumentException("Neither \"ErrorCode\" nor \"SuccessCode\" defined.");
            }
            // Both present is rejected here, with the same rule the typed Initialize enforces.
            if (ls_ErrorCode != null && ls_SuccessCode != null)
            {
                throw new ArgumentException("\"ErrorCode\" and \"SuccessCode\" defined. Only one is allowed.");
            }
            
            int? li_ErrorCode = null;
            if (ls_ErrorCode != null)
            {
                int li_ErrorCodeX;
                if (!int.TryParse(ls_ErrorCode, out li_ErrorCodeX))
                {
                    throw new ArgumentException("Could not parse \"ErrorCode\" as integer.");
                }
                li_ErrorCode = li_ErrorCodeX;
            }
            int? li_SuccessCode = null;
            if(ls_SuccessCode != null)
            {
                int li_SuccessCodeX;
                if (!int.TryParse(ls_SuccessCode, out li_SuccessCodeX))
                {
                    throw new ArgumentException("Could not parse \"SuccessCode\" as integer.");
                }
                li_SuccessCode = li_SuccessCodeX;
            }

            // The dictionary is forwarded so that base initialization sees the full configuration.
            Initialize(ak_Arguments, ls_FileName, ls_WorkingDirectory, ls_Arguments, li_ErrorCode, li_SuccessCode);
        }
    } // class k_ExternalProgramTest
} // namespace Dralevio.Longinus.Client.Watchdog.Actions

using GarmeVan.Remote.Client;
using System;
using System.Diagnostics;
using System.Management;
using Dralevio.Common;
using Dralevio.Common.Diagnostics;
using Dralevio.Common.TerminalServices;

/// <summary>
/// Windows specific IProcessHelper Implementation
/// </summary>
internal sealed class ProcessLocator : IProcessHelper
{
    #region IProcessHelper Members

    /// <summary>
    /// Finds a process by the file name of the process module.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="fileName">The file name.</param>
    /// <returns>
    /// the process instance if found, otherwise null.
    /// </returns>
    Process IProcessHelper.FindProcessByName(int? sessionId, string fileName)
    {
        var foundProcessId = -1;

        using (var managementSearcher = new ManagementObjectSearcher(FormatQuery(sessionId, fileName)))
        {
            managementSearcher.Options.Timeout = TimeSpan.FromSeconds(KMANAGEMENT_ENUM_TO);
            foreach (var result in managementSearcher.Get())
            {
                foundProcessId = (int)(uint)result.GetPropertyValue(PROCESS_ID);
                result.Dispose();

                break;
            }
        }

        return foundProcessId > 0 ? Process.GetProcessById(foundProcessId) : null;
    }

    /// <summary>
    /// Finds a process by the path and name of the executable file started by this process, i.e. matches the
    /// pattern "start [/b] C:\Path\To\App.Exe parameters".
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="fileName">The file name.</param>
    /// <param name="commandLine">A command line to distinguish multiple instances.</param>
    /// <returns>
    /// the process instance if found, otherwise null.
    /// </returns>
    /// <remarks>
    /// It is not recommended to specify the session identifier. Results will be somewhat unpredictable due to
    /// WMI behaviour.
    /// </remarks>
    Process IProcessHelper.FindProcessByPath(int? sessionId, string fileName, string commandLine)
    {
        string processName;
        int colPos, lastSpacePos;
        var foundProcessId = -1;

        using (var managementSearcher = new ManagementObjectSearcher(SELECT_STMT + FormatQuery(sessionId, fileName, commandLine)))
        {
            managementSearcher.Options.Timeout = TimeSpan.FromSeconds(KMANAGEMENT_ENUM_TO);
            foreach (var result in managementSearcher.Get())
            {
                if (!String.IsNullOrEmpty(commandLine))
                {
                    processName = (string)result.GetPropertyValue(COMMAND_LINE);
                    colPos = processName.IndexOf('"');
                    lastSpacePos = processName.IndexOf(' ');
                    if ((colPos != -1) && (lastSpacePos > colPos))
                    {
                        colPos = processName.IndexOf('"', colPos + 1);
                        if (colPos == -1)
                            continue;

                        lastSpacePos = processName.IndexOf(' ', colPos);
                        if (lastSpacePos == -1)
                            continue;
                    }
                    else if (lastSpacePos == -1)
                        continue;

                    processName = processName.Substring(lastSpacePos).Trim();
                    if (processName != commandLine)
                        continue;
                }

                foundProcessId = (int)(uint)result.GetPropertyValue(PROCESS_ID);

                break;
            }
        }

        return foundProcessId > 0 ? Process.GetProcessById(foundProcessId) : null;
    }

    /// <summary>
    /// Determines whether current process is 32-bit on a 64-bit processor.
    /// </summary>
    /// <returns><c>true</c> if current process is 32-bit; <c>false</c> otherwise.</returns>
    bool IProcessHelper.IsCurrentProcess32BitOn64BitProcessor()
    {
        return (IntPtr.Size == 4) && k_ProcessorInfo.GetForCurrentSystem(false).Is64BitArchitecture;
    }

    /// <summary>
    /// Sets the main window state of the specified process to "always on top".
    /// </summary>
    /// <param name="process">The process.</param>
    /// <returns><c>true</c> if the SetWindowPos call succeeded, or <c>false</c> otherwise.</returns>
    bool IProcessHelper.SetMainWindowTopMost(Process process)
    {
        return k_Process.SetMainWindowTopMost(process);
    }

    /// <summary>
    /// Starts a process in the session of the console user. If the calling thread is registered to the system account,
    /// the flag <paramref name="asUser"/> can be used to start the process in the same context as the logged in console
    /// user (i.e. duplication of the logged in user's token).
    /// </summary>
    /// <param name="asUser">
    /// If set to <c>true</c> start process in user context, i.e. duplicates console user
    /// (logged in user) token (system account only).
    /// </param>
    /// <param name="startInfo">The start information.</param>
    /// <returns>
    /// the start process instance, or <c>null</c> if the process was already running in the session (i.e. we did not
    /// start a new process)
    /// </returns>
    Process IProcessHelper.StartVisibleInConsoleSession(bool asUser, ProcessStartInfo startInfo)
    {
        var sessionId = k_TerminalSession.GetIdForPhysicalConsole();

        return asUser
            ? k_Process.StartVisibleAsSystemInSession(sessionId, startInfo)
            : k_Process.StartVisibleInSession(sessionId, startInfo);
    }

    /// <summary>
    /// Waits until the main window of this process becomes available.
    /// </summary>
    /// <param name="process">The process.</param>
    /// <param name="doNotWaitAfter">The time until which no waiting should take place.</param>
    /// <returns><c>true</c> if window handle is available, otherwise <c>false</c></returns>
    bool IProcessHelper.WaitForMainWindow(Process process, DateTime doNotWaitAfter)
    {
        return k_Process.WaitForMainWindow(process, doNotWaitAfter);
    }

    #endregion IProcessHelper Members

    #region Private Static WMI Query Helpers
    private const string EXECUTABLE_PATH = "ExecutablePath";
    private const string SELECT_STMT = "Select ProcessId, " + EXECUTABLE_PATH + ", CommandLine from Win32_Process Where __CLASS = 'Win32_Process'";
    private const string COMMAND_LINE = "CommandLine";
    private const string PROCESS_ID = "ProcessId";
    private const uint KMANAGEMENT_ENUM_TO = 30;

    /// <summary>
    /// Formats the query to retrieve the process information
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="fileName">The file name.</param>
    /// <param name="commandLine">The command line.</param>
    /// <returns>Query that contains where condition that sets start index of where condition to AND, in addition</returns>
    private static string FormatQuery(int? sessionId, string fileName, string commandLine)
    {
        fileName = fileName.Trim('"', '\'').Replace(@"\", @"\\").Replace("'", @"\'");

        string query;
        if (!String.IsNullOrEmpty(commandLine))
            query = String.Concat(" And " + COMMAND_LINE + " Like '%", fileName, "%'");
        else
            query = String.Concat(" And " + COMMAND_LINE + " Like '", fileName, "'");

        if (sessionId != null)
            query += FormattableString.Invariant($" And SessionId = '{sessionId}'");

        return query;
    }

    /// <summary>
    /// Formats the query to retrieve the process information
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="fileName">Name of the file.</param>
    private static string FormatQuery(int? sessionId, string fileName)
    {
        fileName = KmanagementquerystringsEscape(fileName).Replace(@"\", @"\\").Replace("'", @"\'");

        var query = SELECT_STMT + " And " + EXECUTABLE_PATH + " Like '" + fileName + '\'';
        return sessionId is null ? query : $"{query} And SessionId = '{sessionId}'";
    }

    /// <summary>
    /// Converts file system wildcards into WQL wildcards.
    /// </summary>
    /// <param name="procName">Name of the proc.</param>
    private static string KmanagementquerystringsEscape(string procName)
    {
        return procName.Replace('*', '%').Replace('?', '_');
    }
    #endregion
}

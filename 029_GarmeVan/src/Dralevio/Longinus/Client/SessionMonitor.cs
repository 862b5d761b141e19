/*
 * Keeps a session-monitor program running under the watchdog. ActivateSessionMonitor builds one
 * rule that finds processes whose name contains the application's file name and tests every five
 * seconds that they still run. On failure the rule runs the caller's action combined with a
 * start-program action, and activation also starts the program at once. StartSessionMonitor
 * relaunches the program and depends on the start action that activation created.
 * DeactivateSessionMonitor pauses a running watchdog, kills the tracked processes, removes the
 * rule and resumes. The rule field is the shared state: non-null means active.
 */
using GarmeVan.Remote.Client;
using Microsoft;
using Dralevio.Common.Security;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Watchdog.Actions;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Dralevio.Collections.SpecializedT;

namespace Dralevio.Longinus.Client
{
  class SessionMonitor
  {
    readonly ILogger Log;

    k_Rule _sessionMonitorRule;
    k_StartProgramAction _sessionMonitorStartAction;
    readonly IProcessHelper _processHelper;
    readonly string _applicationFullPath;
    readonly IWatchdog _watchdog;
    readonly IMaintenanceScreenManager _maintenanceScreenManager;

    public SessionMonitor(ILoggerFactory loggerFactory, string applicationFullPath, IWatchdog watchdog, IBlackboardManager blackboard,
        IMaintenanceScreenManager maintenanceScreenManager, IProcessHelper processHelper)
    {
      Requires.NotNull(loggerFactory, nameof(loggerFactory));
      Requires.NotNull(watchdog, nameof(watchdog));
      Requires.NotNullOrEmpty(applicationFullPath, nameof(applicationFullPath));
      Requires.NotNull(blackboard, nameof(blackboard));
      Requires.NotNull(processHelper, nameof(processHelper));
      _maintenanceScreenManager = maintenanceScreenManager;
      Log = loggerFactory.Create(nameof(SessionMonitor));
      _applicationFullPath = applicationFullPath;
      _watchdog = watchdog;
      _processHelper = processHelper;
    }

    public void ActivateSessionMonitor(string argumentString, k_ActionBase serviceRunning)
    {
      // Activation is idempotent: a second call while a rule exists returns without touching the
      // watchdog.
      if (_sessionMonitorRule != null)
        return;

      Log.Info("ActivateSessionMonitor called");
      // check that session monitor isn't already active
      if (_sessionMonitorRule != null)
        throw new InvalidOperationException("The existing rule must be released before new can be activated");

      // create and activate new rule
      _sessionMonitorRule = new k_Rule
      {
        ApplicationName = "SessionMonitor.exe",
        Name = nameof(SessionMonitor)
      };

      // fill this rule
      // preparation (session monitor is probably running on startup even the safe mode)
      string appName = Path.GetFileNameWithoutExtension(_applicationFullPath);
      // The pattern wraps the file name without its extension in wildcards. For example,
      // Tools\SessionMonitor.exe gives appName SessionMonitor and the pattern *SessionMonitor*.
      var act = FindProcessAction.CreateForProcessName(_processHelper, $"*{appName}*");

      _sessionMonitorRule.AddPreparationAction(act);

      // test (check that it's still running)
      k_ProcessRunningTest testAction = new k_ProcessRunningTest();
      testAction.Initialize(null);
      _sessionMonitorRule.AddTestAction(testAction);

      // Becomes true only when the current process token's user is LocalSystem. Any failure to
      // open or query the token leaves it false and is logged at info level.
      bool runInRemoteSession = false;
      try
      {
        using (var token = k_AccessToken.OpenCurrent(e_TokenAccess.Query))
        {
          runInRemoteSession = token.User.IsWellKnown(WellKnownSidType.LocalSystemSid);
        }
      }
      catch (Exception ex)
      {
        Log.Info(
            ex,
            "Session monitor will not run as system. Exception: {0}.",
            ex.Message);
      }

      // The extended action's constructor throws FileNotFoundException when its native library
      // file is absent. In that case the catch falls back to the plain start action, which has no
      // remote-session path.
      try
      {
        _sessionMonitorStartAction = new k_StartProgramActionEx(_processHelper);
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "Failed to use VNC.dll for starting processes in remote sessions.");

        _sessionMonitorStartAction = new k_StartProgramAction(_processHelper);
      }

      // The launch path, the working directory (the path's own folder) and the argument string all
      // come from the constructor path and this call.
      _sessionMonitorStartAction.Initialize(
          null,
          _applicationFullPath,
          Path.GetDirectoryName(_applicationFullPath),
          argumentString,
          TimeSpan.Zero,
          true,
          false,
          false,
          runInRemoteSession);
      // Set after Initialize so that it overrides whatever Initialize put into StartInfo.
      _sessionMonitorStartAction.StartInfo.UseShellExecute = false;

      // The failure action is the & combination, defined on k_ActionBase, of the caller's action
      // and the start action.
      _sessionMonitorRule.AddFailureAction(serviceRunning & _sessionMonitorStartAction);
      _sessionMonitorRule.Interval = TimeSpan.FromSeconds(5);

      _watchdog.AddRule(_sessionMonitorRule);

      // Launches the program now instead of waiting for the rule's first failing test.
      StartSessionMonitor();
    }

    /// <summary>
    /// Requires a prior ActivateSessionMonitor, since _sessionMonitorStartAction is only assigned
    /// there. A null or empty argumentString keeps the arguments already stored on the action.
    /// </summary>
    public void StartSessionMonitor(string argumentString = null)
    {
      Log.Info("StartSessionMonitor: enter.");
      if (!string.IsNullOrEmpty(argumentString))
      {
        _sessionMonitorStartAction.Arguments = argumentString;
      }

      _sessionMonitorStartAction.Execute();
      if (_maintenanceScreenManager == null && _maintenanceScreenManager == null)
      {
        Log.Info("StartSessionMonitor: failed to get Maintenance screen manager.");
      }

      // Blocks the calling thread for three seconds before activating the maintenance screen, and
      // does so only when a manager was supplied and reports IsOn.
      if (_maintenanceScreenManager != null && _maintenanceScreenManager.IsOn)
      {
        Thread.Sleep(TimeSpan.FromSeconds(3)); //wait for SessionMonitor to launch
        _maintenanceScreenManager.Activate();
        Log.Info("StartSessionMonitor: activated maintenance screen.");
      }

      Log.Info("StartSessionMonitor: exit.");
    }

    public void DeactivateSessionMonitor()
    {
      if (_sessionMonitorRule == null)
        return;
      Log.Info("DeactivateSessionMonitor called");
      // Stopping a running watchdog first keeps the rule from running its failure action, and
      // restarting the program, between the kill and the rule's removal. The flag remembers
      // whether to restart the watchdog afterwards.
      bool watchdogStoppedHere = _watchdog.IsRunning();
      if (watchdogStoppedHere)
        _watchdog.Stop();
      KillSessionMonitor();
      _watchdog.RemoveRule(_sessionMonitorRule, true);
      // Clearing the field marks the monitor inactive, so a later ActivateSessionMonitor can build
      // a fresh rule.
      _sessionMonitorRule = null;

      // continue watchdog
      if (watchdogStoppedHere)
        _watchdog.Start();

      Log.Debug("SessionMonitor deactivated");
    }

    public void KillSessionMonitor()
    {
      // Throws when no rule is active. DeactivateSessionMonitor checks for a rule before calling
      // here.
      if (_sessionMonitorRule is null)
      {
        throw new InvalidOperationException("mk_SessionMonitorRule is null");
      }
      Log.Info("KillSessionMonitor enter.");

      // Each process gets its own try, so one failed kill is logged and the loop moves on. Every
      // kill waits up to one second for the exit.
      foreach (Process process in _sessionMonitorRule.Processes)
      {
        try
        {
          process.Kill();
          process.WaitForExit(1000);
        }
        catch
        {
          Log.Info("KillSessionMonitor: failed to kill a process.");
        }
      }

      // Forgets the processes whether or not each kill succeeded.
      _sessionMonitorRule.ClearProcesses();

      Log.Info("KillSessionMonitor exit.");
    }
  }
}

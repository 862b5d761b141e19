using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft;
using NLog;
using Dralevio.Common;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog
{
	public class Watchdog : IWatchdog, IDisposable
	{
		#region Private declarations

		private static readonly Logger Log = LogManager.GetLogger("Watchdog.Watchdog");
		private static Watchdog instance;

		#endregion

		public static Watchdog Create(IOsHelper osHelper, IProcessHelper processHelper, ITerminalSessionHelper terminalSessionHelper)
		{
			Requires.NotNull(osHelper, "osHelper");
			Requires.NotNull(processHelper, "processHelper");
			Requires.NotNull(terminalSessionHelper, "terminalSessionHelper");

			if (instance == null)
			{
				instance = new Watchdog(osHelper, processHelper, terminalSessionHelper);
			}

			return instance;
		}

		#region Private declarations

		private readonly IScheduler mk_Scheduler = new k_Scheduler();
		private readonly Dictionary<string, Func<IAction>> actions = new Dictionary<string, Func<IAction>>();
		private readonly Dictionary<IRule, ISchedulerEvent> rules = new Dictionary<IRule, ISchedulerEvent>();
		private readonly Dictionary<string, IPingingApp> pingingPrograms = new Dictionary<string, IPingingApp>();

		/// <summary>
		/// There is no unsubscription from the instances so the watchdog thus
		/// has to be a singleton.
		/// </summary>
		/// <param name="osHelper">An implementation of GarmeVan.Remote.Client.OsHelper</param>
		/// <param name="processHelper">An implementation of GarmeVan.Remote.Client.ProcessHelper.</param>
		/// <param name="terminalSessionHelper">An implementation of GarmeVan.Remote.Client.TerminalSessionHelper.</param>
		private Watchdog(IOsHelper osHelper, IProcessHelper processHelper, ITerminalSessionHelper terminalSessionHelper)
		{
			Requires.NotNull(osHelper, "osHelper");
			Requires.NotNull(processHelper, "processHelper");

			RegisterAction(Actions.k_CloseProgramAction.ms_ActionId, () => new Actions.k_CloseProgramAction());
			RegisterAction(Actions.k_ExternalProgramTest.ms_ActionId, () => new Actions.k_ExternalProgramTest());
			RegisterAction(Actions.FindProcessAction.ActionId, () => new Actions.FindProcessAction(processHelper));
			RegisterAction(Actions.k_PingFindProcessAction.ms_ActionId, () => new Actions.k_PingFindProcessAction());
			RegisterAction(Actions.k_PingTimeoutTestOnRunningProcess.ms_ActionId, () => new Actions.k_PingTimeoutTestOnRunningProcess());
			RegisterAction(Actions.k_PingTimeoutTest.ms_ActionId, () => new Actions.k_PingTimeoutTest());
			RegisterAction(Actions.ProcessMemoryTest.actionId, () => new Actions.ProcessMemoryTest());
			RegisterAction(Actions.k_ProcessRespondingTest.ms_ActionId, () => new Actions.k_ProcessRespondingTest());
			RegisterAction(Actions.k_ProcessRunningTest.ms_ActionId, () => new Actions.k_ProcessRunningTest());
			RegisterAction(Actions.k_ResetAction.ms_ActionId, () => new Actions.k_ResetAction(osHelper));
			RegisterAction(Actions.k_StartProgramAction.ActionId, () => new Actions.k_StartProgramAction(processHelper));
			RegisterAction(Actions.StartProgramInConsoleSessionAction.ActionId, () => new Actions.StartProgramInConsoleSessionAction(processHelper, terminalSessionHelper));
			RegisterAction(Actions.k_EmergencyAction.ms_ActionId, () => new Actions.k_EmergencyAction());
			RegisterAction(Actions.k_KillRuleAction.ms_ActionId, () => new Actions.k_KillRuleAction());
			RegisterAction(Actions.k_DelayedAction.ms_ActionId, () => new Actions.k_DelayedAction());
		}

		#endregion

		/// <summary>
		/// Readonly access to all processes
		/// </summary>
		public Process[] Processes { get { return Process.GetProcesses(); } }

		/// <summary>
		/// Readonly access to all rules
		/// </summary>
		public IEnumerable<IRule> Rules
		{
			get
			{
				lock (rules)
				{
					return new List<IRule>(rules.Keys);
				}
			}
		}

		#region Pinging app access

		/// <summary>
		/// Adds a PingingApp structure to the watchdog. This struct is used
		/// to track ping-intervals for applications.
		/// </summary>
		/// <param name="as_Name">The name of the app (in common, an application could implement several programs)</param>
		public void AddPingingApp(string as_Name)
		{
			pingingPrograms.Add(as_Name, new k_PingingApp());
		}

		#endregion

		#region Rule management methods

		/// <summary>
		/// Add the new monitoring-rule to the queue
		/// </summary>
		/// <param name="ak_Rule">The new Rule</param>
		/// <exception cref="InvalidOperationException">In case the rule is already assigned to a watchdog or its interval is below 50ms.</exception>
		public void AddRule(IRule ak_Rule)
		{
			if (ak_Rule.Watchdog != null)
			{
				throw new InvalidOperationException("Rule seems to be already assigned to a watchdog.");
			}

			if (ak_Rule.Interval < TimeSpan.FromMilliseconds(50))
			{
				throw new InvalidOperationException("The interval of a rule must be at least 50ms. Rule cannot be added.");
			}

			Log.Info("AddRule: name - '{0}', interval - '{1}'", ak_Rule.Name, ak_Rule.Interval);
			lock (rules)
			{
				var lk_Event = mk_Scheduler.AddPeriodicEvent(RuleCallback, ak_Rule, DateTime.UtcNow, ak_Rule.Interval);
				ak_Rule.Watchdog = this;
				rules.Add(ak_Rule, lk_Event);
			}
		}

		/// <summary>
		/// Determines whether the rule is current in watchdogs queue.
		/// </summary>
		/// <param name="ak_Rule">The rule.</param>
		/// <returns>True if rule contained, otherwise false.</returns>
		public bool ContainsRule(IRule ak_Rule)
		{
			lock (rules)
			{
				return rules.ContainsKey(ak_Rule);
			}
		}

		/// <summary>
		/// Clears all rules from monitor queue
		/// </summary>
		public void Clear()
		{
			lock (rules)
			{
				foreach (var lk_Event in rules.Values)
				{
					mk_Scheduler.RemoveEvent(lk_Event);
				}
				rules.Clear();
			}
		}

		public bool DeregisterAction(string as_ActionId)
		{
			return actions.Remove(as_ActionId);
		}

		/// <summary>
		/// Returns state and current ping intervall
		/// </summary>
		/// <param name="as_Name">Name of the application</param>
		/// <returns>PingingApp instance representing this application</returns>
		public IPingingApp GetPingingApp(string as_Name)
		{
			IPingingApp lk_PingingApp;
			pingingPrograms.TryGetValue(as_Name, out lk_PingingApp);

			return lk_PingingApp;
		}

		public IAction CreateAction(string actionId)
		{
			Requires.NotNullOrEmpty(actionId, "actionId");

			var result = actions.TryGetValue(actionId, out var action);
			Requires.Argument(result, "actionId", "The action \"{0}\" is not supported.", actionId);
			return action();
		}

		public void RegisterAction(string actionId, Func<IAction> actionCreator)
		{
			Requires.NotNullOrEmpty(actionId, "actionId");
			Requires.NotNull(actionCreator, "actionCreator");

			actions.Add(actionId, actionCreator);
		}

		/// <summary>
		/// Removes the given app monitoring state from the rule monitor queue
		/// </summary>
		/// <param name="as_Name">Name of the application</param>
		/// <returns>True if the app has been removed, false otherwise</returns>
		public bool RemovePingingApp(string as_Name)
		{
			return pingingPrograms.Remove(as_Name);
		}

		/// <summary>
		/// Removes the given rule from the queue
		/// </summary>
		/// <param name="ak_Rule">The rule to be removed (a disposed rule)</param>
		/// <param name="async">true for async removing, false for sync. removing</param>
		/// <returns>True if rule has been removed, false otherwise</returns>
		public bool RemoveRule(IRule ak_Rule, bool @async = true)
		{
			return RemoveRuleAndAwaitCompletedState(ak_Rule, !@async);
		}

		private bool RemoveRuleAndAwaitCompletedState(IRule ak_Rule, bool waitTillRuleWillBeCompleted)
		{
			ISchedulerEvent ev;
			lock (rules)
			{
				if (!rules.TryGetValue(ak_Rule, out ev))
				{
					return false;
				}

				mk_Scheduler.RemoveEvent(ev);
				rules.Remove(ak_Rule);
			}

			if (waitTillRuleWillBeCompleted)
			{
				while (ev.IsRunning)
				{
					Thread.Sleep(10);
				}
			}

			return true;
		}

		public void RuleStateChanged(IRule ak_Rule, e_RuleState ae_OldState)
		{
			// Fire state changed event
			if (RuleStateChangedEvent != null)
			{
				try
				{
					RuleStateChangedEvent(ak_Rule, ae_OldState, ak_Rule.State);
				}
				catch (Exception e)
				{
					Trace.TraceError(e.Message);
				}
			}
		}

		private void RuleCallback(object ak_Object)
		{
			var lk_Rule = (IRule)ak_Object;
			try
			{
				Log.Trace("Execute the rule '{0}'", lk_Rule == null ? "" : lk_Rule.Name);
				lk_Rule.Execute();
				Log.Trace("The rule '{0}' completed", lk_Rule == null ? "" : lk_Rule.Name);
			}
			catch (Exception e)
			{
				Log.Info(e, "The rule '{0}' execution failed: {1}", lk_Rule == null ? "" : lk_Rule.Name, e.Message);

				// Remove broken rule
				try
				{
					// Remove from scheduler queue
					if (lk_Rule != null)
						RemoveRule(lk_Rule);

					if (RuleBrokenEventHandler != null)
						RuleBrokenEventHandler(lk_Rule, e);

				}
				catch (Exception ex)
				{
					Log.Trace(ex, "Failed to remove a failed rule. Exception: {0}", e.Message);
				}
			}
		}
		#endregion

		#region IDisposable members

		public void Dispose()
		{
			foreach (var lk_Rule in new List<IRule>(Rules))
			{
				RemoveRule(lk_Rule);
			}
			Stop();
		}

		#endregion

		public event RuleBrokenEventHandler RuleBrokenEventHandler;

		public event RuleStateChangedEventHandler RuleStateChangedEvent;

		public bool IsRunning()
		{
			return mk_Scheduler.IsRunning;
		}

		public void Start()
		{
			mk_Scheduler.Start();
		}

		public void Stop()
		{
			mk_Scheduler.Stop();
		}
	}
}

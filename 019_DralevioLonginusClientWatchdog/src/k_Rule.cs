/*
 * A monitoring rule with four ordered action lists and a locked list of watched processes. Execute
 * runs the preparation actions, then the tests until the first one fails, then sets State and runs
 * either the success or the failure actions; suspended preparation and test actions are skipped.
 * Adding an action requires that it is initialized and has no rule yet, and then binds it to this
 * rule. A state change notifies the watchdog and then every action. LastFailedAction follows the
 * action being run, so an exception that escapes Execute can be traced to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using NLog;

namespace Dralevio.Longinus.Client.Watchdog
{
	public class k_Rule : IRule
	{
		/// <summary>
		/// Only this list is guarded, by locking on itself; the action lists are not locked.
		/// </summary>
		private readonly List<Process> mk_Processes = new List<Process>();

		private IWatchdog mk_Watchdog;
		private string ms_Name;
		private string ms_ApplicationName;
		private TimeSpan mk_Interval;
		private bool mb_SendSessionCommands;
		private readonly List<IAction> mk_FailureActions = new List<IAction>();
		private readonly List<IAction> mk_PreparationActions = new List<IAction>();
		private readonly List<IAction> mk_SuccessActions = new List<IAction>();
		private readonly List<IAction> mk_TestActions = new List<IAction>();

		private e_RuleState me_RuleState;

		public String ApplicationName
		{
			get { return ms_ApplicationName; }
			set { ms_ApplicationName = value;}
		}

		public TimeSpan Interval
		{
			get { return mk_Interval; }
			set { mk_Interval = value; }
		}

		public String Name
		{
			get { return ms_Name; }
			set { ms_Name = value; }
		}

		/// <summary>
		/// Number of processes added to the rule monitor for this application
		/// </summary>
		public Int32 ProcessCount
		{
			get
			{
				lock (mk_Processes)
				{
					return mk_Processes.Count;
				}
			}
		}

		public Process[] Processes
		{
			get
			{
				lock (mk_Processes)
				{
					// Returns a copied array so callers can iterate without holding the lock; the
					// Process objects in it are still the ones held here.
					return mk_Processes.ToArray();
				}
			}
		}

		public Boolean SendSessionCommands
		{
			get { return mb_SendSessionCommands; }
			set { mb_SendSessionCommands = value;}
		}

		public e_RuleState State
		{
			get { return me_RuleState; }
			set
			{
				// Returning early on an unchanged state means repeated Ok runs raise no further
				// notifications.
				if (me_RuleState == value)
					return;

				var le_OldState = me_RuleState;
				me_RuleState = value;
				// Needs the watchdog, which Watchdog.AddRule assigns before the rule is scheduled.
				mk_Watchdog.RuleStateChanged(this, le_OldState);

				foreach (IAction lk_Action in FailureActions)
				{
					lk_Action.RuleStateChanged(le_OldState);
				}

				foreach (IAction lk_Action in PreparationActions)
				{
					lk_Action.RuleStateChanged(le_OldState);
				}

				foreach (IAction lk_Action in SuccessActions)
				{
					lk_Action.RuleStateChanged(le_OldState);
				}

				foreach (IAction lk_Action in TestActions)
				{
					lk_Action.RuleStateChanged(le_OldState);
				}

				me_RuleState = value;
			}
		}

		public IEnumerable<IAction> FailureActions
		{
			get { return mk_FailureActions; }
		}

		public IEnumerable<IAction> PreparationActions
		{
			get { return mk_PreparationActions; }
		}

		public IEnumerable<IAction> SuccessActions
		{
			get { return mk_SuccessActions; }
		}

		public IEnumerable<IAction> TestActions
		{
			get { return mk_TestActions; }
		}

		public IWatchdog Watchdog
		{
			get { return mk_Watchdog; }
			set { mk_Watchdog = value; }
		}

		public void AddProcess(Process ak_Process)
		{
			lock (mk_Processes)
			{
				mk_Processes.Add(ak_Process);
			}
		}

		/// <summary>
		/// Each Process is disposed before it is removed, so any arrays taken earlier from
		/// Processes hold disposed objects afterwards.
		/// </summary>
		public void ClearProcesses()
		{
			lock (mk_Processes)
			{
				foreach (var lk_Process in mk_Processes)
				{
					lk_Process.Dispose();
				}
				mk_Processes.Clear();
			}
		}

		/// <summary>
		/// Set just before each action runs and cleared after each normal phase, so it is non-null
		/// after an exception only.
		/// </summary>
		public IAction LastFailedAction { get; private set; }

		public Boolean Execute()
		{
			// Throws before any action runs if an action is uninitialized or bound to another
			// rule.
			CheckActionInitialization();

			// Execute preparation actions
			foreach (var lk_Action in mk_PreparationActions)
			{
				LastFailedAction = lk_Action;

				if (lk_Action.IsSuspended()) 
					continue;

				lk_Action.Execute();
			}

			// If no test ran, because the list is empty or every test is suspended, Execute
			// returns true without changing State or running outcome actions.
			var lbTestsExecuted = false;
			var lbSuccess = true;

			// Execute test actions
			foreach (var lk_Action in mk_TestActions)
			{
				LastFailedAction = lk_Action;

				if (lk_Action.IsSuspended()) 
					continue;

				lbTestsExecuted = true;

				// The first failing test stops the others; with tests A, B and C where B returns
				// false, C is skipped, State becomes Error and the failure actions run.
				if (!lk_Action.Execute())
				{
					lbSuccess = false;
					break;
				}
				
			}
			LastFailedAction = null;
			if (!lbTestsExecuted)
				return lbSuccess;

			// Execute success or failure actions
			IEnumerable<IAction> lk_Actions;

			if (lbSuccess)
			{
				State = e_RuleState.Ok;
				lk_Actions = mk_SuccessActions;
			}
			else
			{
				State = e_RuleState.Error;
				lk_Actions = mk_FailureActions;
			}

			// Outcome actions are not checked for suspension, and their results are ignored.
			foreach (var lk_Action in lk_Actions)
			{
				LastFailedAction = lk_Action;
				lk_Action.Execute();
			}

			LastFailedAction = null;

			return lbSuccess;
		}

		/// <summary>
		/// Removes the process from the watch list
		/// </summary>
		/// <param name="ak_Process">The process that is not to be watched any longer</param>
		/// <returns>True if the process has been removed, false otherwise</returns>
		public Boolean RemoveProcess(Process ak_Process)
		{
			lock (mk_Processes)
			{
				return mk_Processes.Remove(ak_Process);
			}
		}

		/// <summary>
		/// Only preparation and test actions are suspended; with all tests suspended, Execute
		/// returns true and no outcome actions run.
		/// </summary>
		public void Suspend(TimeSpan ak_Interval)
		{
			foreach (var lk_Action in mk_PreparationActions)
			{
				lk_Action.Suspend(ak_Interval);
			}

			foreach (var lk_Action in mk_TestActions)
			{
				lk_Action.Suspend(ak_Interval);
			}
		}

		public void Resume()
		{
			foreach (var lk_Action in mk_PreparationActions)
			{
				lk_Action.Resume();
			}

			foreach (var lk_Action in mk_TestActions)
			{
				lk_Action.Resume();
			}
		}

		#region Action management access methods

		/// <summary>
		/// The check runs before the list is changed, so a rejected action is not added; an action
		/// already added to one list cannot go into another, because its Rule is then set.
		/// </summary>
		public void AddFailureAction(IAction ak_Action)
		{
			CheckAndAssignAction(ak_Action);
			mk_FailureActions.Add(ak_Action);
		}

		public void AddPreparationAction(IAction ak_Action)
		{
			CheckAndAssignAction(ak_Action);
			mk_PreparationActions.Add(ak_Action);
		}

		public void AddSuccessAction(IAction ak_Action)
		{
			CheckAndAssignAction(ak_Action);
			mk_SuccessActions.Add(ak_Action);
		}

		public void AddTestAction(IAction ak_Action)
		{
			CheckAndAssignAction(ak_Action);
			mk_TestActions.Add(ak_Action);
		}

		public Boolean ContainsFailureAction(IAction ak_Action)
		{
			return mk_FailureActions.Contains(ak_Action);
		}

		public Boolean ContainsPreparationAction(IAction ak_Action)
		{
			return mk_PreparationActions.Contains(ak_Action);
		}

		public Boolean ContainSuccessAction(IAction ak_Action)
		{
			return mk_SuccessActions.Contains(ak_Action);
		}

		public Boolean ContainsTestAction(IAction ak_Action)
		{
			return mk_TestActions.Contains(ak_Action);
		}

		/// <summary>
		/// Removing does not clear the action's Rule, so a removed action still cannot be added to
		/// any rule.
		/// </summary>
		public Boolean RemoveFailureAction(IAction ak_Action)
		{
			return mk_FailureActions.Remove(ak_Action);
		}

		public Boolean RemovePreparationAction(IAction ak_Action)
		{
			return mk_PreparationActions.Remove(ak_Action);
		}

		public Boolean RemoveSuccessAction(IAction ak_Action)
		{
			return mk_SuccessActions.Remove(ak_Action);
		}

		public Boolean RemoveTestAction(IAction ak_Action)
		{
			return mk_TestActions.Remove(ak_Action);
		}

		#endregion

		public override string ToString()
		{
			return String.Format("Rule: '{0}'", Name ?? "undefined");
		}

		/// <summary>
		/// Yields lazily, in the order preparation, test, success, failure.
		/// </summary>
		private IEnumerable<IAction> AllActions
		{
			get
			{
				foreach (var lk_Action in mk_PreparationActions)
				{
					yield return lk_Action;
				}

				foreach (var lk_Action in mk_TestActions)
				{
					yield return lk_Action;
				}

				foreach (var lk_Action in mk_SuccessActions)
				{
					yield return lk_Action;
				}

				foreach (var lk_Action in mk_FailureActions)
				{
					yield return lk_Action;
				}
			}
		}

		private void CheckActionInitialization()
		{
			foreach (var lk_Action in AllActions)
			{
				if (!lk_Action.IsInitialized)
					throw new InvalidOperationException("Rule contains uninitialized action and cannot be executed.");

				// Compares by reference, so the action must be bound to this exact rule instance.
				if (lk_Action.Rule != this)
					throw new InvalidOperationException("Rule contains action that is assigned to another rule. Rule will not be executed.");
			}
		}

		private void CheckAndAssignAction(IAction ak_Action)
		{
			// check
			if (ak_Action.Rule != null)
				throw new InvalidOperationException("Action seems to be already assigned to a rule.");

			if (!ak_Action.IsInitialized)
				throw new InvalidOperationException("Action is not initialized and therefore may not be added to a rule.");

			// assign
			ak_Action.Rule = this;
		}
	}
}

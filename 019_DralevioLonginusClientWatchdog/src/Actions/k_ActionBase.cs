/*
 * Abstract base for watchdog actions that keeps the owning rule, an optional list of sub-actions,
 * an alias and a suspension deadline. Initializing from a configuration asks the watchdog's
 * factory for each configured sub-action, aliases and initializes it recursively, then hands the
 * argument dictionary to the overridable dictionary overload. Setting Rule, Suspend and Resume all
 * cascade into the sub-actions, so a composite and its children share one rule and one suspension
 * state. The &, |, ~ and ! operators wrap actions in and, or and not compositions.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	public abstract class k_ActionBase : IAction
	{
		private IRule mk_Rule;
		private Boolean mb_IsInitialized;
		private List<IAction> mk_SubActions;
		private String ms_ActionAlias;
		/// <summary>
		/// The action counts as suspended while this lies in the future; its default value is
		/// DateTime.MinValue, which reads as not suspended.
		/// </summary>
		private DateTime mk_ResumptionTime;

		#region Logical grammar overloading

		/// <summary>
		/// Overloads action statements with the bitwise-and operator. The resulting action
		/// is an and-composition of both of its parts.
		/// </summary>
		/// <param name="ak_Action1">Left-hand-side action</param>
		/// <param name="ak_Action2">Right-hand-side action</param>
		/// <returns>And-composition of the two given actions</returns>
		public static k_ActionBase operator &(k_ActionBase ak_Action1, k_ActionBase ak_Action2)
		{
			return new k_AndAction(ak_Action1, ak_Action2);
		}

		/// <summary>
		/// Overloads action statements with the bitwise-or operator. The resulting action
		/// is an or-composition of both of its parts.
		/// </summary>
		/// <param name="ak_Action1">Left-hand-side action</param>
		/// <param name="ak_Action2">Right-hand-side action</param>
		/// <returns>Or-composition of the two given actions</returns>
		public static k_ActionBase operator |(k_ActionBase ak_Action1, k_ActionBase ak_Action2)
		{
			return new k_OrAction(ak_Action1, ak_Action2);
		}

		public static k_ActionBase operator ~(k_ActionBase ak_Action)
		{
			return new k_NotAction(ak_Action);
		}

		public static k_ActionBase operator !(k_ActionBase ak_Action)
		{
			return new k_NotAction(ak_Action);
		}

		#endregion

		protected IWatchdog Watchdog
		{
			// Read through the rule, so this works only once Rule has been assigned.
			get { return Rule.Watchdog; }
		}

		protected string SafeRuleName
		{
			// Lets log messages name the rule even before one has been assigned.
			get { return mk_Rule != null ? mk_Rule.ToString() : "undefined"; }
		}

		#region IAction
		/// <summary>
		/// The base Initialize methods never set this; derived classes must set it, because k_Rule
		/// refuses to add or run uninitialized actions.
		/// </summary>
		public Boolean IsInitialized
		{
			get { return mb_IsInitialized; }
			protected set { mb_IsInitialized = value; }
		}

		public virtual IRule Rule
		{
			get { return mk_Rule; }
			set
			{
				mk_Rule = value;

				// Cascading here makes every nested sub-action report the same owning rule as its
				// composite.
				if (SubActions != null)
				{
					foreach (var lk_Action in SubActions)
					{
						lk_Action.Rule = value;
					}
				}
			}
		}

		public string ActionAlias
		{
			get { return ms_ActionAlias ?? "undefined"; }
			set { ms_ActionAlias = value; }
		}

		public abstract Boolean Execute();

		public virtual void Initialize(IDictionary<String, String> ak_Arguments)
		{
			// NOP
		}

		public virtual void Initialize(IActionConfiguration ak_ActionConfiguration, IWatchdog ak_Watchdog)
		{
			// Without a watchdog there is no factory, so sub-actions are skipped and only the
			// arguments are applied.
			if (ak_ActionConfiguration.SubActions != null && ak_Watchdog != null)
			{
				List<IAction> lk_Actions = new List<IAction>();
				foreach (var lk_SubActionConfig in ak_ActionConfiguration.SubActions)
				{
					var lk_Action = ak_Watchdog.CreateAction(lk_SubActionConfig.ActionId);
					lk_Action.ActionAlias = lk_SubActionConfig.ActionAlias;
					lk_Action.Initialize(lk_SubActionConfig, ak_Watchdog);
					lk_Actions.Add(lk_Action);
				}

				// An empty sub-action list leaves SubActions null, which decides whether the
				// exception below is rethrown.
				if (lk_Actions.Count != 0)
					SubActions = lk_Actions;
			}

			try
			{
				// The base dictionary overload does nothing; an override may reject arguments with
				// NotSupportedException, which a composite with sub-actions tolerates.
				Initialize(ak_ActionConfiguration.Arguments);
			}
			catch (NotSupportedException)
			{
				// rethrow only if there are no subactions
				if (SubActions == null)
					throw;
			}
		}

		public void RuleStateChanged(e_RuleState ae_OldState)
		{
			// NOP
		}

		public List<IAction> SubActions
		{
			get { return mk_SubActions; }
			set { mk_SubActions = value; }
		}

		public virtual void Suspend(TimeSpan ak_Interval)
		{
			// A zero interval suspends until Resume, because the deadline becomes
			// DateTime.MaxValue; a 5 second interval gives local now plus 5 seconds.
			mk_ResumptionTime = ak_Interval.TotalMilliseconds == 0 ? new DateTime(DateTime.MaxValue.Ticks) : DateTime.Now + ak_Interval;

			if (mk_SubActions != null)
			{
				foreach (var lk_Action in mk_SubActions)
				{
					lk_Action.Suspend(ak_Interval);
				}
			}
		}

		public virtual void Resume()
		{
			// Putting the deadline at MinValue makes IsSuspended false at once.
			mk_ResumptionTime = new DateTime(DateTime.MinValue.Ticks);

			if (mk_SubActions != null)
			{
				foreach (var lk_Action in mk_SubActions)
				{
					lk_Action.Resume();
				}
			}
		}

		public Boolean IsSuspended()
		{
			// Compares against local time, matching how Suspend sets the deadline.
			return mk_ResumptionTime > DateTime.Now;
		}

		#endregion
	}
}

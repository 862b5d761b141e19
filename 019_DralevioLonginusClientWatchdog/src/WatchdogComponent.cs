/*
 * Hosts the singleton Watchdog as a component: Initialize fetches the OS, process and session
 * helpers, gets the shared watchdog, loads rules from configuration, subscribes to configuration
 * changes and registers the watchdog as the IWatchdog service. ReloadConfiguration clears every
 * rule and rebuilds each configured rule with its four action lists; one rule that fails to build
 * is logged and skipped so the rest still load. Rules that throw while running are removed through
 * the broken-rule event. Activate and Deactivate start and stop the scheduler.
 */
using System;
using NLog;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration.Manager;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog
{
	[ComponentConfigurationType(typeof(k_ConfigurationLinkArguments))]
	public class WatchdogComponent : IComponent, IServiceLocator, IDisposable, IActivatable
	{
		static private Logger Log = LogManager.GetLogger("Watchdog.WatchdogComponent");

		private Watchdog mk_Watchdog;
		private k_ConfigurationLinkArguments mk_ConfigArguments;
		private IServiceLocator mk_SvLocator;
		private IConfigurationManager mk_ConfigurationManager;
		private IEventBroker mk_EventBroker;

		#region Implementations of IComponent - Using the component by the ComponentBroker framework

		#region Implementation of IComponent

		public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
		{
			mk_SvLocator = ak_SvLocator;
			// Create returns an existing instance if one was made before, so every component
			// shares one watchdog and its rules, and the helpers passed in later calls are
			// ignored.
			mk_Watchdog = Watchdog.Create(ak_SvLocator.FindThrow<IOsHelper>(), ak_SvLocator.FindThrow<IProcessHelper>(), ak_SvLocator.FindThrow<ITerminalSessionHelper>());
			// Arguments of any other type become null here, and ReloadConfiguration then loads no
			// rules.
			mk_ConfigArguments = ak_Arguments as k_ConfigurationLinkArguments;
			mk_ConfigurationManager = ak_SvLocator.FindThrow<IConfigurationManager>();
			// The watchdog has to exist before this call, because the reload begins by clearing
			// it.
			ReloadConfiguration();

			// The event broker is optional; without it, configuration changes are not picked up
			// after start-up.
			if (ak_SvLocator.TryFind(out mk_EventBroker))
				mk_EventBroker.AddHandler("ConfigModified", ModifyConfigHandler);

			mk_Watchdog.RuleBrokenEventHandler += RuleBrokenEventHandler;
			mk_SvLocator.TryRegister<IWatchdog>(mk_Watchdog);
		}

		#endregion

		#region Implementation of IServiceLocator

		/// <summary>
		/// Answers only for IWatchdog and returns null for every other type.
		/// </summary>
		public Object FindService(Type ak_Type)
		{
			if (ak_Type == typeof (IWatchdog))
				return mk_Watchdog;

			return null;
		}

		#endregion

		#region Implemenation of IDisposable

		/// <summary>
		/// Only detaches this component from the locator, the broker and the watchdog event; the
		/// shared watchdog itself is neither stopped nor cleared here.
		/// </summary>
		public void Dispose()
		{
			if (mk_SvLocator != null)
				mk_SvLocator.TryUnregister<IWatchdog>(mk_Watchdog);

			mk_SvLocator = null;

			if (mk_EventBroker != null)
			{
				mk_EventBroker.RemoveHandler("ConfigModified", ModifyConfigHandler);
				mk_EventBroker = null;
			}

			if (mk_Watchdog != null)
				mk_Watchdog.RuleBrokenEventHandler -= RuleBrokenEventHandler;
			mk_Watchdog = null;
		}

		#endregion

		private void ModifyConfigHandler(Object sender, EventArgs ak_EventArgs)
		{
			var lk_KeyValue = ak_EventArgs as EventArgs<string, string, object>;

			if (lk_KeyValue == null || mk_ConfigArguments == null)
				return;

			// A change is handled only when its name and path both match this component's
			// configuration link; the event's third value is not read.
			if (lk_KeyValue.Value1 == mk_ConfigArguments.Name && lk_KeyValue.Value2 == mk_ConfigArguments.Path)
			{
				ReloadConfiguration();
			}
		}

		private void ReloadConfiguration()
		{
			// Clearing first makes a reload replace the rule set, so a missing or unreadable
			// configuration leaves the watchdog with no rules.
			mk_Watchdog.Clear();

			k_WatchdogConfiguration lk_Config = null;
			if (mk_ConfigArguments != null && mk_ConfigArguments.Name != null && mk_ConfigArguments.Path != null)
			{
				lk_Config = mk_ConfigurationManager.TryGetElement<k_WatchdogConfiguration>(mk_ConfigArguments.Name, mk_ConfigArguments.Path);
			}

			if (lk_Config != null && lk_Config.Rules != null)
			{
				foreach (var lk_RuleConfig in lk_Config.Rules)
				{
					try
					{
						// A fresh rule is built each time; every action is created by the factory
						// and initialized before it is added, since k_Rule rejects uninitialized
						// or already-assigned actions.
						IRule lk_Rule = new k_Rule();
						lk_Rule.Name = lk_RuleConfig.Name;
						lk_Rule.ApplicationName = lk_RuleConfig.ApplicationName;
						lk_Rule.SendSessionCommands = lk_RuleConfig.SendSessionCommands;
						// For example, 1000 becomes one second; AddRule rejects anything below 50
						// ms, and that rejection lands in the catch below.
						lk_Rule.Interval = TimeSpan.FromMilliseconds(lk_RuleConfig.IntervalInMs);

						if (lk_RuleConfig.FailureActions != null)
						{
							foreach (var lk_ActionConfig in lk_RuleConfig.FailureActions)
							{
								var lk_Action  = mk_Watchdog.CreateAction(lk_ActionConfig.ActionId);
								lk_Action.Initialize(new k_ActionConfigurationView(lk_ActionConfig), mk_Watchdog);
								lk_Rule.AddFailureAction(lk_Action);
							}
						}

						if (lk_RuleConfig.PreparationActions != null)
						{
							foreach (var lk_ActionConfig in lk_RuleConfig.PreparationActions)
							{
								var lk_Action = mk_Watchdog.CreateAction(lk_ActionConfig.ActionId);
								lk_Action.Initialize(new k_ActionConfigurationView(lk_ActionConfig), mk_Watchdog);
								lk_Rule.AddPreparationAction(lk_Action);
							}
						}

						if (lk_RuleConfig.SuccessActions != null)
						{
							foreach (var lk_ActionConfig in lk_RuleConfig.SuccessActions)
							{
								var lk_Action = mk_Watchdog.CreateAction(lk_ActionConfig.ActionId);
								lk_Action.Initialize(new k_ActionConfigurationView(lk_ActionConfig), mk_Watchdog);
								lk_Rule.AddSuccessAction(lk_Action);
							}
						}

						if (lk_RuleConfig.TestActions != null)
						{
							foreach (var lk_ActionConfig in lk_RuleConfig.TestActions)
							{
								var lk_Action = mk_Watchdog.CreateAction(lk_ActionConfig.ActionId);
								lk_Action.Initialize(new k_ActionConfigurationView(lk_ActionConfig), mk_Watchdog);
								lk_Rule.AddTestAction(lk_Action);
							}
						}

						// Added last, so the scheduler only ever sees a fully built rule.
						mk_Watchdog.AddRule(lk_Rule);
					}
					catch (Exception ex)
					{
						// Only this rule is dropped; the loop goes on with the next configured
						// rule.
						Log.Error(ex, "Rule \"" + lk_RuleConfig.Name + "\" could not be loaded: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Removes the rule that raised a broken-exception from the queue (and thus
		/// prevent the watchdog from being stopped).
		/// </summary>
		/// <param name="rule">Is the rule that broke</param>
		/// <param name="exception">The exception that occured while processing the rule and its action - possibly a general failure.</param>
		private void RuleBrokenEventHandler(IRule rule, Exception exception)
		{
			if (rule == null)
			{
				Log.Error("RuleBrokenEventHandler was called with rule == null.");
				return;
			}

			var ruleName = "<noname>";
			if (rule != null && rule.Name != null)
				ruleName = rule.Name;

			// Read before removal; k_Rule sets it to each action just before running it, so it
			// names the action that was running when the exception escaped.
			var lastAction = rule.LastFailedAction;
			var exceptionMsg = "<noexception>";
			if (exception != null && exception.Message != null)
				exceptionMsg = exception.Message;

			try
			{
				// Watchdog's callback has already removed the rule before raising this event, so
				// this call usually finds nothing and returns false.
				mk_Watchdog.RemoveRule(rule);

				var actionName = "<unknown>";
				if (lastAction != null)
					actionName = lastAction.ActionAlias ?? lastAction.GetType().Name;
				Log.Info(exception, "Rule \"{0}\" was removed, because the action \"{1}\" threw the following exception:\n{2}", ruleName, actionName, exceptionMsg);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Tried to remove the rule \"" + ruleName + ", because it threw an exception (" + exceptionMsg + "), but removing failed with the following exception:\n" + ex.Message);
			}
		}
		#endregion

		#region IActivatable implementation
		public void Activate()
		{
			mk_Watchdog.Start();
		}

		public void Deactivate()
		{
			mk_Watchdog.Stop();
		}

		public bool IsActive
		{
			get { return mk_Watchdog.IsRunning(); }
		}
		#endregion
	}
}

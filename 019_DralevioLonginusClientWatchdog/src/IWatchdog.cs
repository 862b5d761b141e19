using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog
{
	public delegate void RuleStateChangedEventHandler(IRule ak_Rule, e_RuleState ae_OldState, e_RuleState ae_NewState);

    /// <summary>
    /// One Watchdog observes a list of Rules and calls them at regular Intervals.
    /// </summary>
    public interface IWatchdog
    {
        /// <summary>
        /// The observed processes of all rules.
        /// </summary>
        Process[] Processes { get; }
        /// <summary>
        /// The rules this Watchdog observes.
        /// </summary>
        IEnumerable<IRule> Rules { get; }
        void AddPingingApp(string as_UniqueName);
        /// <summary>
        /// Add a rule to the watchdog rule list.
        /// </summary>
        /// <param name="ak_Rule">The <see cref="T:Dralevio.Longinus.Client.Watchdog.IRule"/> that should be added.</param>
        void AddRule(IRule ak_Rule);
        /// <summary>
        /// Remove all rules and stop this watchdog.
        /// </summary>
        void Clear();
        /// <summary>
        /// Check if the watchdog contains a spezific rule.
        /// </summary>
        /// <param name="ak_Rule">The <paramref name="ak_Rule"/> for which the watchdog will be checked.</param>
        /// <returns>True if the rule is part of this watchdogs rule collection.</returns>
        bool ContainsRule(IRule ak_Rule);
        bool DeregisterAction(string as_ActionId);
        IPingingApp GetPingingApp(string as_UniqueName);

        /// <summary>
        /// Factory method to create an action from an action id.
        /// </summary>
        /// <param name="actionId">The id of the action.</param>
        IAction CreateAction(string actionId);

        /// <summary>
        /// Register an action that will be used to create an action of the specific type if <see cref="CreateAction"/> will be called.
        /// </summary>
        void RegisterAction(string actionId, Func<IAction> actionCreator);

        bool RemovePingingApp(string as_UniqueName);
        /// <summary>
        /// Remove a <paramref name="ak_Rule"/> from this watchdogs rule collection.
        /// </summary>
        /// <returns>True if the rule was found and removed.</returns>
        bool RemoveRule(IRule ak_Rule, bool async = true);
        /// <summary>
        /// Internally this will be called from <paramref name="ak_Rule"/> if the rule calling state changes.
        /// </summary>
        void RuleStateChanged(IRule ak_Rule, e_RuleState ae_OldState);
        event RuleStateChangedEventHandler RuleStateChangedEvent;
        void Start();
        void Stop();
        bool IsRunning();
    }
}

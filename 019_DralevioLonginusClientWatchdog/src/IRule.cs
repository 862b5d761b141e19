using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog
{
    /// <summary>
    /// An IRule watches the state of a single application.
    /// An IRule calls all its FailureActions, PreparationActions, SuccessActions or TestActions
    /// </summary>
    public interface IRule
    {
        /// <summary>
        /// The application name that should be watched.
        /// </summary>
        string ApplicationName { get; set; }
        /// <summary>
        /// The interval between two rule executions.
        /// </summary>
        TimeSpan Interval { get; set; }
        /// <summary>
        /// The last failed action or null.
        /// </summary>
        IAction LastFailedAction { get; }
        /// <summary>
        /// The name of the rule.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The number of watched processes.
        /// <seealso cref="T:Dralevio.Longinus.Client.Watchdog.IRule" />
        /// </summary>
        int ProcessCount { get; }
        /// <summary>
        /// The watched processes of this rule.
        /// <seealso cref="Dralevio.Longinus.Client.Watchdog.IRule"/>
        /// </summary>
        Process[] Processes { get; }
        /// <summary>
        /// A flag that indicates whether GarmeVan should be informed about rule state changes.
        /// </summary>
        bool SendSessionCommands { get; set; }
        /// <summary>
        /// The current rule state <see cref="Dralevio.Longinus.Client.Watchdog.e_RuleState"/>
        /// </summary>
        e_RuleState State { get; set; }
        /// <summary>
        /// The collection of failure actions that will be executed if at least on test action fails.
        /// </summary>
        IEnumerable<IAction> FailureActions { get; }
        /// <summary>
        /// The collection of preparation actions that will be executed before any test action will be executed.
        /// </summary>
        IEnumerable<IAction> PreparationActions { get; }
        /// <summary>
        /// The collection of success actions that will be executed if all test action has been successfully executed.
        /// </summary>
        IEnumerable<IAction> SuccessActions { get; }
        /// <summary>
        /// The collection of test actions that will be executed in order.
        /// </summary>
        IEnumerable<IAction> TestActions { get; }
        /// <summary>
        /// The IWatchdog that holds this rule and monitors the application state.
        /// </summary>
        IWatchdog Watchdog { get; set; }
        void AddProcess(Process ak_Process);
        void ClearProcesses();
        /// <summary>
        /// The task that executes all rule actions.
        /// </summary>
        /// <returns>
        /// True if all rule test actions have succeeded.
        /// </returns>
        bool Execute();
        bool RemoveProcess(Process lk_Process);
        void AddFailureAction(IAction ak_Action);
        void AddPreparationAction(IAction ak_Action);
        void AddSuccessAction(IAction ak_Action);
        void AddTestAction(IAction ak_Action);
        bool ContainsFailureAction(IAction ak_Action);
        bool ContainsPreparationAction(IAction ak_Action);
        bool ContainSuccessAction(IAction ak_Action);
        bool ContainsTestAction(IAction ak_Action);
        bool RemoveFailureAction(IAction ak_Action);
        bool RemovePreparationAction(IAction ak_Action);
        bool RemoveSuccessAction(IAction ak_Action);
        bool RemoveTestAction(IAction ak_Action);
        void Suspend(TimeSpan ak_Interval);
        void Resume();
    }
}

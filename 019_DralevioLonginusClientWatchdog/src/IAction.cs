/*
 * Declares the members of a watchdog action: initialization from arguments or from a
 * configuration, a boolean Execute, the owning rule, nested sub-actions picked by alias,
 * rule-state notification and timed suspension.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog
{
    public interface IAction
    {
        bool IsInitialized { get; }
        IRule Rule { get;  set; }

        bool Execute();
        void Initialize(IDictionary<string, string> ak_Arguments);
        void Initialize(IActionConfiguration actionConfiguration, IWatchdog watchdog);
        void RuleStateChanged(e_RuleState ae_OldState);
        List<IAction> SubActions { get; set; }
        string ActionAlias { get; set; }

        void Suspend(TimeSpan ak_Interval);
        void Resume();
        bool IsSuspended();
    }
}

using JsonRPC;

using GarmeVan.Configuration;


namespace GarmeVan.Modules.Contracts.Processes
{
    [RPC( "garmeVan.processes.blocker" )]
    public interface IProcessBlocker
    {
        #region Properties

        /// <summary>
        /// Gets the rules used to block running processes.
        /// </summary>
        [RPCProperty]
        ProcessBlockRule[] Rules { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new rule by which running processes will be blocked.
        /// </summary>
        /// <param name="rule">The rule.</param>
        [RPCMethod]
        void AddRule(ProcessBlockRule rule);

        /// <summary>
        /// Removes the specified rule.
        /// </summary>
        /// <param name="rule">The rule to remove.</param>
        [RPCMethod]
        void RemoveRule(ProcessBlockRule rule);

        /// <summary>
        /// Removes all rules.
        /// </summary>
        [RPCMethod]
        void ClearRules();

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a process that is forbidden will be blocked.
        /// </summary>
        [RPCEvent]
        event BlockingProcessEventHandler Blocking;

        /// <summary>
        /// Occurs when a process was forbidden but could not be blocked.
        /// </summary>
        [RPCEvent]
        event UnableToBlockProcessEventHandler UnableToBlock;

        /// <summary>
        /// Occurs when a process was forbidden and was successfully blocked.
        /// </summary>
        [RPCEvent]
        event BlockedProcessEventHandler Blocked;
        #endregion

        [RPCMethod]
        void CloseProcesses( string[] pathsOrUwpPackageNames, float timeForProcessesToCloseInSeconds );
    }
}

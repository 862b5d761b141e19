namespace Dralevio.Longinus.Client.Watchdog
{
    public delegate void RuleBrokenEventHandler(IRule ak_Rule, System.Exception ak_Exception);
    /// <summary>
    /// An enum that determines the current rule state.
    /// </summary>
    public enum e_RuleState
    {
        /// <summary>
        /// The state is yet unknown because the rule was not already executed.
        /// </summary>
        Unknown,
        /// <summary>
        /// All rule test actions succeeded.
        /// </summary>
        Ok,
        /// <summary>
        /// A rule test action failed.
        /// </summary>
        Error
    }
}

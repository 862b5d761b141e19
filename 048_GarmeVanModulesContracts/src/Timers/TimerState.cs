namespace GarmeVan.Modules.Contracts.Timers
{
    /// <summary>
    /// Lists three timer states, and Stopped, as value 0, is the default.
    /// </summary>
    public enum TimerState
    {
        Stopped,
        Paused,
        Running
    }
}

namespace GarmeVan.Modules.Contracts.Timers
{
    /// <summary>
    /// Declares a state-change callback that receives the timer, then its new state and then its
    /// old state.
    /// </summary>
    public delegate void TimerStateChangedEventHandler(ITimer timer, TimerState newState, TimerState oldState);
}

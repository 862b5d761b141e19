namespace GarmeVan.Modules.Contracts.Timers
{
    /// <summary>
    /// Declares a callback that receives the timer that triggered.
    /// </summary>
    public delegate void TimerTriggeredEventHandler(ITimer timer);
}

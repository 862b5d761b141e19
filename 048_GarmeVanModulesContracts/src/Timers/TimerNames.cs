namespace GarmeVan.Modules.Contracts.Timers
{
    /// <summary>Names of the timers the runtime looks up.</summary>
    public static class TimerNames
    {
        public const string MaximumDuration = "MaximumDuration";
    }
}

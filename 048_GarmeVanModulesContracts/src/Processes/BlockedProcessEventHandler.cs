namespace GarmeVan.Modules.Contracts.Processes
{
    /// <summary>
    /// Defines the method that is called when a process
    /// is blocked by GarmeVan.
    /// </summary>
    /// <param name="processId">The process Id.</param>
    /// <param name="fileName">The filename of the process.</param>
    /// <param name="processName">The internal process name.</param>
    public delegate void BlockedProcessEventHandler(int processId, string fileName, string processName);
}

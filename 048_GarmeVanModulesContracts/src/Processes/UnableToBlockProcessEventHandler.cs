namespace GarmeVan.Modules.Contracts.Processes
{
    /// <summary>
    /// Defines the method that is called when a process
    /// that should have been blocked could not be blocked.
    /// </summary>
    /// <param name="processId">The process Id.</param>
    /// <param name="fileName">The filename of the process.</param>
    /// <param name="processName">The internal process name.</param>
    public delegate void UnableToBlockProcessEventHandler(int processId, string fileName, string processName);
}

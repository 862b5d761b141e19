namespace Dralevio.Longinus.Client.Net
{
    /// <summary>
    /// Status of the automatic registration of the client at the GarmeVan Server.
    /// </summary>
    public interface IClientAutoRegistrationStatus
    {
        bool IsLoginDataAvailable { get; }

        bool IsRegistrationRunning { get; }

        int FailCount { get; }
    }
}

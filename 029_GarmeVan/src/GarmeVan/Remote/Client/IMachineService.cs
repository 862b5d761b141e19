namespace GarmeVan.Remote.Client
{
    /// <summary>
    /// Starts and stops the machines of the service (console commands "start" and "stop").
    /// </summary>
    public interface IMachineService
    {
        Task StartAsync();

        Task StopAsync();
    }
}

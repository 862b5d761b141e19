namespace Dralevio.Longinus.Client.Net
{
    using System.Threading.Tasks;

    /// <summary>
    /// Client connection to GarmeVan Server to exchange state information.
    /// </summary>
    public interface IClientDefaultConnectionManager
    {
        /// <summary>
        /// Gets a value indicating whether this client is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        Task Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        Task Stop();
    }
}

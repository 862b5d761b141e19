namespace Dralevio.Framework.Processing
{
#region INCLUDED NAMESPACES
    using System.Threading.Tasks;
    using System.Threading;
#endregion

    /// <summary>
    /// An asynchronous processor that can start and stop processing with a given cancellation token. 
    /// </summary>
    public interface IAsyncProcessor
    {
        Task StartAsync(CancellationToken cancellationToken);
        Task StopAsync(CancellationToken cancellationToken);
        bool IsRunning { get; }
    }

    /// <summary>
    /// A processor that can start and stop processing. 
    /// </summary>
    public interface IProcessor
    {
        /// <summary>
        /// Starts processing asynchronously.
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// Explicitly signals processor to stop processing asynchronously.
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Checks whether processor is currently running.
        /// </summary>
        bool IsRunning { get; }
    }
}

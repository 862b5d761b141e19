namespace Dralevio.Longinus.Client.Net
{
    using System;

    using Dralevio.Framework;

    /// <summary>
    /// Client implementation to connect to GarmeVan Server and exchanging state information.
    /// </summary>
    /// <seealso cref="IClientDefaultConnectionManager" />
    public interface IClient:
        IClientDefaultConnectionManager        
    {
        /// <summary>
        /// Occurs when client disconnected from server.
        /// </summary>
        event Action<IClient> Disconnected;

        /// <summary>
        /// Occurs when client connected to server.
        /// </summary>
        event Action<IClient, IClientRegistration> Connected;

        /// <summary>
        /// Occurs when new job from server received.
        /// </summary>
        event EventHandler<NewJobArgs> NewJobReceived;

        bool IsConnectionToServerFailed { get; }

        bool IsConnectedToServer { get; }

        bool IsSklStateSynchronizationFinished { get; }
    }
}

/*
 * Client transport contract. A connector is started with a timeout or with options, synchronously
 * or asynchronously; it then writes or sends strings and is later stopped or disconnected.
 * Received text, connection, disconnection and errors arrive as events whose first argument is the
 * connector itself. Start reports its outcome as a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC
{
    public delegate void MessageClientConnectorHasConnectedEventHandler(IMessageClientConnector client);
    public delegate void MessageClientConnectorHasDisconnectedEventHandler(IMessageClientConnector client);
    public delegate void MessageClientConnectorMessageReceivedEventHandler(IMessageClientConnector client, string message);
    public delegate void MessageClientConnectorErrorEventHandler(IMessageClientConnector client, Exception exception);

    public interface IMessageClientConnector : IDisposable
    {
        bool IsStarted { get; }
        CancellationToken CancellationToken { get; }
        bool ServerExists { get; }
        string Address { get; }
        string Name { get; }

        event MessageClientConnectorMessageReceivedEventHandler MessageReceived;
        event MessageClientConnectorHasConnectedEventHandler Connected;
        event MessageClientConnectorHasDisconnectedEventHandler Disconnected;
        event MessageClientConnectorErrorEventHandler Error;

        /// <summary>
        /// Overloads that take the timeout in milliseconds, as a TimeSpan, or inside an options
        /// object whose default is null.
        /// </summary>
        bool Start(int timeOutInMilliseconds, bool failEarlyWhenNoServerExists);
        bool Start(TimeSpan timeout, bool failEarlyWhenNoServerExists);
        bool Start(MessageClientStartOptions startOptions = null);

        Task<bool> StartAsync(MessageClientStartOptions startOptions = null);

        void Write(string message);

        void Disconnect();
        void SendMessage(string message);
        void Stop();
    }
}

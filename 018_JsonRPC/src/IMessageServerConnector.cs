/*
 * Server transport contract. A connector is started and stopped, and it exposes its address, its
 * current ClientConnection array and an assignable IStatistics instance. Each event passes the
 * connector and the affected connection, plus the message text, the exception, or the
 * IClientConnectionAuthorizator involved.
 */
using JsonRPC.Statistics;
using System;

namespace JsonRPC
{
    /// <summary>
    /// Counterpart signatures with a MessageServer as the sender; this set has no message-received
    /// signature.
    /// </summary>
    public delegate void MessageServerClientConnectionConnectedEventHandler(MessageServer server, ClientConnection connection);
    public delegate void MessageServerClientConnectionDisconnectedEventHandler(MessageServer server, ClientConnection connection);
    public delegate void MessageServerClientConnectionErrorEventHandler(MessageServer server, ClientConnection connection, Exception exception);
    public delegate void MessageServerClientConnectionNotAuthorizedEventHandler(MessageServer server, ClientConnection connection, IClientConnectionAuthorizator authorizator);

    /// <summary>
    /// The same shapes with the connector as the sender, used by the events declared below.
    /// </summary>
    public delegate void MessageServerConnectorClientConnectionConnectedEventHandler(IMessageServerConnector server, ClientConnection connection);
    public delegate void MessageServerConnectorClientConnectionDisconnectedEventHandler(IMessageServerConnector server, ClientConnection connection);
    public delegate void MessageServerConnectorClientConnectionNotAuthorizedEventHandler(IMessageServerConnector server, ClientConnection connection, IClientConnectionAuthorizator authorizator);
    public delegate void MessageServerConnectorClientConnectionMessageReceivedEventHandler(IMessageServerConnector server, ClientConnection connection, string message);
    public delegate void MessageServerConnectorClientConnectionErrorEventHandler(IMessageServerConnector server, ClientConnection connection, Exception exception);

    public interface IMessageServerConnector : IDisposable
    {
        /// <summary>
        /// Returned as an array, not as a live collection.
        /// </summary>
        ClientConnection[] Connections { get; }
        /// <summary>
        /// Read-write, so the IStatistics instance can be assigned after the connector is built.
        /// </summary>
        IStatistics Statistics { get; set; }
        string Address { get; }

        event MessageServerConnectorClientConnectionMessageReceivedEventHandler ClientMessageReceived;
        event MessageServerConnectorClientConnectionConnectedEventHandler ClientConnected;
        event MessageServerConnectorClientConnectionDisconnectedEventHandler ClientDisconnected;
        event MessageServerConnectorClientConnectionNotAuthorizedEventHandler ClientNotAuthorized;
        event MessageServerConnectorClientConnectionErrorEventHandler ClientError;

        void Start();

        void Stop();
    }
}

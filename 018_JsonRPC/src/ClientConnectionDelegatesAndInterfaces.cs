/*
 * Declares the handler signatures for client connection events and the contracts for supplying a
 * process id, authorizing a client by its process id, and reacting when all connections are lost.
 */
using JsonRPC.Delegates;
using System;

namespace JsonRPC
{
    public delegate void ClientConnectionNotAuthorizedEventHandler(ClientConnection connection, IClientConnectionAuthorizator authorizator);
    public delegate void ClientConnectionConnectedEventHandler(ClientConnection connection);
    public delegate void ClientConnectionErrorEventHandler(ClientConnection connection, Exception exception);

    public delegate void ConnectionDependentResourceFreedEventHandler(IConnectionDependentResource sender);

    public interface IClientConnectionProcessIdProvider
    {
        int ProcessId { get; }
    }

    public interface IClientConnectionAuthorizator
    {
        bool IsAuthorized(uint clientProcessId);
        void UnableToRetrieveClientProcessId(int errorCode);
    }

    public interface IConnectionDependentResource
    {
        void OnAllConnectionsLost();

        /// <summary>
        /// Handlers receive the resource itself as sender, so one handler can serve several
        /// resources.
        /// </summary>
        event ConnectionDependentResourceFreedEventHandler ResourceFreed;
    }

}

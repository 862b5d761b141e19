/*
 * Ties a resource's lifetime to a client connection: the id is "clientConnection:" plus the
 * connection id, and the resource removes itself once the connection reports it is disconnected.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Resources
{
    public class ClientConnectionResource : Resource
    {
        #region Constructor

        public ClientConnectionResource(ClientConnection clientConnection) : base("clientConnection:" + clientConnection.Id)
        {
            this.clientConnection = clientConnection;
            clientConnection.Disconnected += ClientConnection_Disconnected;
        }

        #endregion

        #region Callbacks

        private void ClientConnection_Disconnected(ClientConnection sender)
        {
            // Remove returns the same task on repeated calls, so discarding it here is enough to
            // start removal once.
            _ = Remove();
        }

        #endregion

        #region Properties

        public string ClientConnectionId => clientConnection.Id;

        #endregion

        #region Variables

        private readonly ClientConnection clientConnection;

        #endregion
    }
}

/*
 * Holds settable flags for server connection, connection failure and synchronization completion.
 */
namespace GarmeVan.SiteRemote
{
    public class ConnectionToServerState
    {
        public bool IsConnected { get; set; }

        public bool IsConnectionFailed { get; set; }

        public bool IsSynchronizationFinished { get; set; }
    }
}

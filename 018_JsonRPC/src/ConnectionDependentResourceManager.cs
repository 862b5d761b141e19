/*
 * Keeps two reference counts for connection-dependent resources, both guarded by one lock: one per
 * client connection and resource, and one total per resource across all connections. AddResource
 * increments both counts. It subscribes to a connection's Disconnected event on that connection's
 * first resource, and to a resource's ResourceFreed event on its first total reference.
 * RemoveResource decrements both counts, and when a resource's total reaches zero it calls
 * OnAllConnectionsLost. A disconnect removes all of that connection's references at once. A freed
 * resource is dropped from every connection without that callback.
 */
using System.Collections.Generic;
using System.Linq;

namespace JsonRPC
{
    public class ConnectionDependentResourceManager
    {
        private readonly object syncRoot = new object();

        /// <summary>
        /// Maps each connection to its own per-resource counts. An entry exists only while the
        /// connection holds at least one resource.
        /// </summary>
        private readonly Dictionary<ClientConnection, ConnectionDependentResourceInfo> resourceReferencesByClientConnection 
            = new Dictionary<ClientConnection, ConnectionDependentResourceInfo>();

        /// <summary>
        /// Total reference count per resource, summed over all connections.
        /// </summary>
        private readonly Dictionary<IConnectionDependentResource, int> allResourceReferences = new Dictionary<IConnectionDependentResource, int>();

        public void AddResource(IConnectionDependentResource resource, ClientConnection clientConnection)
        {
            lock (syncRoot)
            {
                if (!this.resourceReferencesByClientConnection.TryGetValue(clientConnection, out var connectionReferences))
                {
                    // First reference for this client connection, add the disconnected listener.
                    connectionReferences = new ConnectionDependentResourceInfo();

                    this.resourceReferencesByClientConnection.Add(clientConnection, connectionReferences);

                    clientConnection.Disconnected += OnClientConnectionDisconnected;
                }

                // TryGetValue leaves resourceCount at 0 when the resource is missing, so the first
                // add stores 1. Adding the same resource twice for one connection stores 2.
                connectionReferences.ResourceReferences.TryGetValue(resource, out var resourceCount);
                connectionReferences.ResourceReferences[resource] = resourceCount + 1;

                // Subscribes only when the resource has no total entry yet. A second connection
                // adding it just raises the count, for example from 1 to 2.
                if (!this.allResourceReferences.TryGetValue(resource, out var count))
                {
                    // First reference, start listening for resource disposal.
                    resource.ResourceFreed += Resource_ResourceFreed;
                }

                this.allResourceReferences[resource] = count + 1;
            }
        }

        public bool HasReferences(IConnectionDependentResource resource)
        {
            lock (syncRoot)
            {
                if (!this.allResourceReferences.TryGetValue(resource, out var count))
                    return false;

                return count > 0;
            }
        }

        public void RemoveResource(IConnectionDependentResource resource, ClientConnection clientConnection) => RemoveResource(resource, clientConnection, false);

        /// <summary>
        /// removeAllClientConnectionReferences is true only when called from
        /// OnClientConnectionDisconnected. The public overload removes a single reference.
        /// </summary>
        private void RemoveResource(IConnectionDependentResource resource, ClientConnection clientConnection, bool removeAllClientConnectionReferences)
        {
            lock (syncRoot)
            {
                // Each of the three lookups returns quietly when nothing is registered, so
                // removing an unknown pair has no effect.
                if (!this.resourceReferencesByClientConnection.TryGetValue(clientConnection, out var connectionReferences))
                {
                    // Client connection wasn't connected to this manager.
                    return;
                }

                var resourceReferences = connectionReferences.ResourceReferences;

                if (!resourceReferences.TryGetValue(resource, out var resourceCount))
                {
                    // The resource wasn't registered for this client connection.
                    return;
                }

                if (!this.allResourceReferences.TryGetValue(resource, out var count))
                {
                    // The resource wasn't registered for any connection.
                    return;
                }

                // Removes either one reference or all of this connection's references. Example: a
                // connection holding 3 references to a resource whose total is 5, removed on
                // disconnect, leaves the total at 2 and deletes the connection's entry for that
                // resource.
                var decrementBy = removeAllClientConnectionReferences ? resourceCount : 1;
                resourceCount -= decrementBy;
                count -= decrementBy;

                if (resourceCount == 0)
                {
                    resourceReferences.Remove(resource);

                    // Once a connection holds no resources, its entry and Disconnected
                    // subscription are dropped, so a later AddResource subscribes again.
                    if (!resourceReferences.Any())
                    {
                        this.resourceReferencesByClientConnection.Remove(clientConnection);

                        clientConnection.Disconnected -= this.OnClientConnectionDisconnected;
                    }
                }
                else
                {
                    resourceReferences[resource] = resourceCount;
                }

                if (count == 0)
                {
                    allResourceReferences.Remove(resource);
                    // Runs while the lock is held, so the resource's handler executes inside this
                    // manager's lock.
                    resource.OnAllConnectionsLost();
                }
                else
                {
                    allResourceReferences[resource] = count;
                }
            }
        }

        /// <summary>
        /// Drops the resource from the totals and from every connection without calling
        /// OnAllConnectionsLost. Connections left holding nothing are removed and unsubscribed.
        /// </summary>
        private void Resource_ResourceFreed(IConnectionDependentResource resource)
        {
            lock (syncRoot)
            {
                resource.ResourceFreed -= Resource_ResourceFreed;
                this.allResourceReferences.Remove(resource);

                // The pairs are copied first because entries are removed from the dictionary
                // inside the loop.
                foreach(var pair in this.resourceReferencesByClientConnection.ToArray())
                {
                    var connectionReferences = pair.Value;
                    connectionReferences.ResourceReferences.Remove(resource);

                    if (!connectionReferences.ResourceReferences.Any())
                    {
                        this.resourceReferencesByClientConnection.Remove(pair.Key);

                        pair.Key.Disconnected -= this.OnClientConnectionDisconnected;
                    }
                }
            }
        }

        private void OnClientConnectionDisconnected(ClientConnection connection)
        {
            lock (syncRoot)
            {
                // Keys are copied because each RemoveResource call removes entries from this same
                // dictionary. The nested lock re-enters on the same thread. The last removal also
                // drops the connection and unsubscribes from its Disconnected event.
                foreach(var resource in this.resourceReferencesByClientConnection[connection].ResourceReferences.Keys.ToArray())
                {
                    this.RemoveResource(resource, connection, true);
                }
            }
        }

        /// <summary>
        /// A reference type, so the counts dictionary fetched from the outer map is updated in
        /// place without storing it back.
        /// </summary>
        private class ConnectionDependentResourceInfo
        {
            public readonly Dictionary<IConnectionDependentResource, int> ResourceReferences = new Dictionary<IConnectionDependentResource, int>();
        }
    }
}

/*
 * Factory and lookup service for IResource instances over RPC. Process resources are keyed by pid
 * and client-connection resources by an optional id. Both have create, get and create-or-get
 * variants. Window resources are keyed by a window id, and window-frame resources by a window id
 * and a frame id. Both offer create and get. Generic resources can be created with an optional id
 * and JSON data.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Resources
{
    [RPC("garmeVan.resources")]
    public interface IResources
    {
        [RPCProperty]
        IResource[] All { get; }

        [RPCMethod]
        IResource CreateProcessResource(int pid);

        [RPCMethod]
        IResource CreateOrGetProcessResource(int pid);

        [RPCMethod]
        IResource GetProcessResource(int pid);

        [RPCMethod]
        IResource CreateClientConnectionResource(string id = null);

        [RPCMethod]
        IResource CreateOrGetClientConnectionResource(string id = null);

        [RPCMethod]
        IResource GetClientConnectionResource(string id = null);

        [RPCMethod]
        IResource CreateResource(string id = null, JToken data = null);

        [RPCMethod]
        IResource GetResource(string id);

        [RPCMethod]
        IResource GetWindowFrameResource(string windowId, string frameId);

        [RPCMethod]
        IResource GetWindowResource(string windowId);

        [RPCMethod]
        IResource CreateWindowFrameResource(string windowId, string frameId);

        [RPCMethod]
        IResource CreateWindowResource(string windowId);

        /// <summary>
        /// These three Current properties are cached as fixed, like Id on IResource.
        /// </summary>
        [RPCProperty(CacheType.Fixed)]
        IResource CurrentWindowResource { get; }

        [RPCProperty(CacheType.Fixed)]
        IResource CurrentWindowFrameResource { get; }

        [RPCProperty(CacheType.Fixed)]
        IResource CurrentClientConnectionResource { get; }
    }
}

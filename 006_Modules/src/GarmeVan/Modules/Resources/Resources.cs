using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.Resources
{
    public class Resources : IResources
    {
        private readonly JsonRPC.MessageServer _messageServer;
        
        private readonly object _syncLock = new object();
        private readonly List<IResource> _resources = new List<IResource>();

        public Resources(JsonRPC.MessageServer messageServer)
        {
            _messageServer = messageServer;
        }

        public IResource[] All
        {
            get 
            { 
                lock(_syncLock)
                {
                    return _resources.ToArray();
                }
            }
        }

        public IResource CreateOrGetProcessResource(int pid)
        {
            lock(_syncLock)
            {
                var resource = GetProcessResource(pid);

                if(resource == null)
                    resource = CreateProcessResource(pid);

                return resource;
            }
        }

        public IResource CreateProcessResource(int pid)
        {
            lock(_syncLock)
            {
                if(GetProcessResource(pid) != null)
                    throw new InvalidOperationException($"Unable to create. A process resource with the ProcessId {pid} already exists");
                
                var resource = new ProcessResource(pid);

                RegisterResource(resource);

                return resource;
            }
        }

        public IResource GetProcessResource(int pid)
        {
            lock(_syncLock)
            {
                return _resources.FirstOrDefault(a => 
                    a is ProcessResource p && 
                    p.ProcessId == pid
                );
            }
        }

        public IResource CreateOrGetClientConnectionResource(string id = null)
        {
            id = id ?? JsonRPC.ClientConnection.Current.Id;

            lock(_syncLock)
            {
                var resource = GetClientConnectionResource(id);

                if(resource == null)
                    resource = CreateClientConnectionResource(id);

                return resource;
            }
        }

        public IResource CreateClientConnectionResource(string id = null)
        {
            id = id ?? JsonRPC.ClientConnection.Current.Id;

            lock(_syncLock)
            {
                if(GetClientConnectionResource(id) != null)
                    throw new InvalidOperationException("Unable to create. A client connection resource for the current connection (Id = " + id + ") already exists.");

                var resource = new ClientConnectionResource(_messageServer.Connections.First(a => a.Id == id));

                RegisterResource(resource);

                return resource;
            }
        }

        public IResource GetClientConnectionResource(string id = null)
        {
            id = id ?? JsonRPC.ClientConnection.Current.Id;

            lock(_syncLock)
            {
                return _resources.FirstOrDefault(a => a is ClientConnectionResource c && c.ClientConnectionId == id);
            }
        }

        public IResource CreateResource(string uniqueId, JToken data)
        {
            uniqueId = uniqueId ?? Guid.NewGuid().ToString();

            IResource resource;

            lock(_syncLock)
            {
                resource = GetResource(uniqueId);

                if(resource != null)
                    throw new InvalidOperationException("Unable to create. A generic user resource with the Unique Id " + uniqueId + " already exists.");

                resource = new CustomResource(uniqueId, data);

                RegisterResource(resource);

                return resource;
            }
        }
        
        public IResource GetResource(string id)
        {
            lock(_syncLock)
            {
                return _resources.FirstOrDefault(a => a.Id == id);
            }
        }

        public IResource GetWindowFrameResource(string windowId, string frameId)
        {
            return GetResource(CreateWindowFrameResourceIdentifier(windowId, frameId));
        }

        public IResource GetWindowResource(string windowId)
        {
            return GetResource(CreateWindowResourceIdentifier(windowId));
        }

        public IResource CreateWindowFrameResource(string windowId, string frameId)
        {
            var root = GetWindowResource(windowId);

            if(root == null)
                return null;

            var existing = GetWindowFrameResource(windowId, frameId);

            existing?.Remove();

            var resource = CreateResource(CreateWindowFrameResourceIdentifier(windowId, frameId), null);

            root.AddResourceToRemove(resource);

            return resource;
        }

        public IResource CreateWindowResource(string windowId)
        {
            return CreateResource(CreateWindowResourceIdentifier(windowId), null);
        }

        public IResource CurrentWindowResource => null;

        public IResource CurrentWindowFrameResource => null;

        public IResource CurrentClientConnectionResource => CreateOrGetClientConnectionResource();

        private string CreateWindowFrameResourceIdentifier(string windowId, string frameId)
        {
            return "win:" + windowId + "-frame:" + frameId;
        }

        private string CreateWindowResourceIdentifier(string windowId)
        {
            return "win:" + windowId;
        }

        private void RegisterResource(IResource resource)
        {
            resource.Removing += r => {
                lock(_syncLock)
                {
                    _resources.Remove(resource);
                }
            };

            _resources.Add(resource);
        }
    }
}

/*
 * Keeps a cached list of adapter wrappers in step with the machine's network interfaces, matched
 * by Id. GetAdaptersAsync runs the refresh on the thread pool under a lock, so only one refresh
 * changes the shared list at a time. A refresh disposes wrappers whose interface disappeared, adds
 * wrappers for new interfaces, then passes each current interface to its wrapper's Update.
 */
using GarmeVan.Modules.Contracts.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Modules.Network
{
    public class NetworkAdapters : INetworkAdapters
    {
        private readonly IGarmeVanServiceLan lanService;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Shared between refreshes; it is only read or changed while syncRoot is held.
        /// </summary>
        private readonly List<NetworkAdapter> adapters = new List<NetworkAdapter>();

        public NetworkAdapters(IGarmeVanServiceLan garmeVanServiceLan)
        {
            lanService = garmeVanServiceLan;
        }

        public async Task<INetworkAdapter[]> GetAdaptersAsync()
        {
            return await Task.Run(GetAdaptersLocked);
        }

        private INetworkAdapter[] RefreshAdapters()
        {
            var allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // If no interfaces are reported, every wrapper counts as stale and an empty array is
            // returned.
            var staleAdapters = adapters.Where(adapter =>
                allInterfaces.All(nativeInterface => nativeInterface.Id != adapter.Id)).ToArray();

            var newInterfaces = allInterfaces.Where(nativeInterface =>
                adapters.All(adapter => adapter.Id != nativeInterface.Id)).ToArray();

            foreach (var adapter in staleAdapters)
            {
                adapter.Dispose();
                adapters.Remove(adapter);
            }

            foreach (var i in newInterfaces)
            {
                var networkAdapter = new NetworkAdapter(i, lanService);

                adapters.Add(networkAdapter);
            }

            foreach (var i in allInterfaces)
            {
                var networkAdapter = adapters.FirstOrDefault(j => j.Id == i.Id);
                networkAdapter?.Update(i);
            }

            // A new array is returned, so callers keep a snapshot while later refreshes change the
            // list.
            return adapters.ToArray<INetworkAdapter>();
        }

        private INetworkAdapter[] GetAdaptersLocked()
        {
            lock (syncRoot)
            {
                return RefreshAdapters();
            }
        }
    }
}

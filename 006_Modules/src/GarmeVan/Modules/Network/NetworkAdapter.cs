using System;
using System.Net.NetworkInformation;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Network;

namespace GarmeVan.Modules.Network
{
    /// <summary>One of the machine's network interfaces, kept up to date by <see cref="NetworkAdapters"/>.</summary>
    public class NetworkAdapter : INetworkAdapter, IDisposable
    {
        private readonly IGarmeVanServiceLan lanService;
        private NetworkInterface networkInterface;

        public NetworkAdapter(NetworkInterface networkInterface, IGarmeVanServiceLan lanService)
        {
            this.lanService = lanService;
            this.networkInterface = networkInterface;
            Id = networkInterface.Id;
        }

        public string Id { get; }

        public void Update(NetworkInterface networkInterface)
        {
            this.networkInterface = networkInterface;
        }

        public void Dispose()
        {
            networkInterface = null;
        }
    }
}

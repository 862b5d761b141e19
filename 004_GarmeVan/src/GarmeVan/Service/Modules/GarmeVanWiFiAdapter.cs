/*
 * Wraps a Windows Wi-Fi adapter, found by its id, for RPC callers. It scans for networks,
 * disconnects, and reports the connected SSID or network. Scan results go into a list of network
 * wrappers that persists between scans. Each wrapper is matched by BSSID, so callers get the same
 * instance back for a network that is still visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Service.Modules
{
	public sealed class GarmeVanWiFiAdapter : RPCLifeTimeAwareInstance, IWiFiAdapter
	{
		/// <summary>
		/// Persistent network wrappers, reconciled against each new scan report; guarded by locking
		/// on the list itself.
		/// </summary>
		readonly List<GarmeVanWiFiAvailableNetwork> _availableNetworks = new List<GarmeVanWiFiAvailableNetwork>();
		readonly string _id;
		readonly AsyncLazy<WiFiAdapter> _wiFiAdapter;

		public GarmeVanWiFiAdapter ( string id )
		{
			// The adapter is resolved only on first use, and every method awaits this same shared
			// task.
			_wiFiAdapter = new AsyncLazy<WiFiAdapter>(() => WiFiAdapter.FromIdAsync(id).AsTask());
			_id = id;
		}

		internal Task<WiFiAdapter> GetAdapterTask()
		{
			return _wiFiAdapter.Value;
		}

		public async Task<IWiFiAvailableNetwork[]> GetAvailableNetworksAsync()
		{
			WiFiAdapter adapter = await GetAdapterTask();
			// Up to three attempts. A failure whose message contains a particular text is retried
			// on attempts one and two. The third failure, or any other failure, is rethrown.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					await adapter.ScanAsync();
					break;
				}
				catch ( Exception ex )
				{
					if ( ex.Message.Contains(NameLookup.ik(-1735645009)) && i < 2 )
					{
						continue;
					}
					throw;
				}
			}
				
			// Reconciliation: wrappers absent from the report are disposed and removed, the rest
			// are updated with their matching entry, and unseen networks get new wrappers.
			lock (_availableNetworks)
			{
				var newNetworks = adapter.NetworkReport.AvailableNetworks.Where(network => !_availableNetworks.Any(knownNetwork => knownNetwork.HasSameBssid(network))).ToArray();

				// ToArray snapshots the gone networks, so removing them does not modify the list
				// during enumeration.
				foreach (var goneNetwork in _availableNetworks.Where(knownNetwork => !adapter.NetworkReport.AvailableNetworks.Any(knownNetwork.HasSameBssid)).ToArray())
				{
					goneNetwork.Dispose();
					_availableNetworks.Remove(goneNetwork);
				}
				foreach (var network in _availableNetworks)
				{
					var match = adapter.NetworkReport.AvailableNetworks.FirstOrDefault(network.HasSameBssid);

					network.UpdateNetwork(match);
				}


				foreach ( var network in newNetworks )
				{
					var siteRemoteNetwork = new GarmeVanWiFiAvailableNetwork(this, network);
					_availableNetworks.Add(siteRemoteNetwork);
				}

				return _availableNetworks.ToArray<IWiFiAvailableNetwork>();
			}
		}

		public async Task DisconnectAsync()
		{
			var adapter = await GetAdapterTask();

			adapter.Disconnect();
		}

		public async Task<string> GetConnectedSsidAsync()
		{
			var adapter = await GetAdapterTask();

			ConnectionProfile connectionProfile = null;

			for ( int i = 0; i < 3; i++ )
			{
				try
				{
					connectionProfile = await adapter.NetworkAdapter.GetConnectedProfileAsync();
					break;
				}
				catch ( Exception ex )
				{
					if ( ex.Message.Contains(NameLookup.ik(-1735645023)) && i < 2 )
					{
						continue;
					}
					throw;
				}
			}

		
			// Null means no profile or a non-WLAN connection.
			if ( connectionProfile == null || !connectionProfile.IsWlanConnectionProfile )
			{
				return null;
			}
			return connectionProfile.WlanConnectionProfileDetails.GetConnectedSsid();
		}

		public async Task<IWiFiAvailableNetwork> GetConnectedNetworkAsync()
		{
			string connectedSsid = await GetConnectedSsidAsync().ConfigureAwait(false);
			// Matches by SSID, so among several networks sharing an SSID the first one wins.
			// Returns null when none matches.
			return (await GetAvailableNetworksAsync().ConfigureAwait(false)).FirstOrDefault(availableNetwork => availableNetwork.Ssid == connectedSsid);
		}

		internal bool IsSameAdapterId ( string id )
		{
			return id == _id;
		}
	}
}

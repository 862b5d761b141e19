/*
 * Keeps a cached list of Wi-Fi adapter wrappers in step with the adapters the system currently
 * reports. Each call requests Wi-Fi access, enumerates adapter device ids, disposes and drops
 * wrappers whose id vanished, and adds wrappers for new ids, all under a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceWifi : IGarmeVanServiceWifi
    {
        /// <summary>
        /// Shared across calls and used as the lock object, so concurrent refreshes cannot
        /// interleave their changes.
        /// </summary>
        private readonly List<GarmeVanWiFiAdapter> wifiAdapters = new List<GarmeVanWiFiAdapter>();

        public async Task<IWiFiAdapter[]> GetAdaptersAsync()
        {
            var access = await WiFiAdapter.RequestAccessAsync();
            if (access != WiFiAccessStatus.Allowed)
            {
                // When access is not allowed, cached wrappers are left untouched.
                return Array.Empty<IWiFiAdapter>();
            }

            var availableAdaptersCollection = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
            var availableAdapterIds = availableAdaptersCollection.Select(a => a.Id).ToArray();
            lock (this.wifiAdapters)
            {
                var newlyAvailableAdapterIds = availableAdapterIds.Where(availableAdapterId =>
                    !this.wifiAdapters.Any(a => a.IsSameAdapterId(availableAdapterId))).ToArray();
                // Both differences are materialized before the list is changed, because removing
                // items while still enumerating it would throw.
                var noLongerAvailableAdapters = this.wifiAdapters.Where(a => !availableAdapterIds.Any(a.IsSameAdapterId)).ToArray();
                foreach (var noLongerAvailableAdapter in noLongerAvailableAdapters)
                {
                    noLongerAvailableAdapter.Dispose();
                    this.wifiAdapters.Remove(noLongerAvailableAdapter);
                }

                foreach (var availableAdapterId in newlyAvailableAdapterIds)
                {
                    var wifiAdapter = new GarmeVanWiFiAdapter(availableAdapterId);

                    this.wifiAdapters.Add(wifiAdapter);
                }

                // The array is a copy, so callers cannot alter the cache, while surviving wrappers
                // stay the same instances across calls.
                return this.wifiAdapters.ToArray();
            }
        }
    }
}

/*
 * Collects the identities of all Tinkerforge devices that answer an enumeration request on a
 * shared IPConnection. EnumerateAsync attaches a temporary callback and sends the request. It then
 * keeps waiting in windows of refreshTimeout until one full window passes with no callback, and
 * returns the devices sorted by Position. Cancel, also called from Dispose, cuts the wait short
 * and yields whatever was gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using JsonRPC;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Devices;
using GarmeVan.Plugin.Tinkerforge;
using Tinkerforge;
using ILogger = GarmeVan.Common.Contracts.Logger.ILogger;

namespace GarmeVan.Plugin.Tinkerforge
{
    internal class DeviceEnumerator : IDisposable
    {
        private readonly IPConnection ipConnection;
        /// <summary>
        /// Replaced by each EnumerateAsync call and set to null when it ends, so Cancel only
        /// affects a run in progress.
        /// </summary>
        private CancellationTokenSource getDeviceCancellationTokenSource = new CancellationTokenSource();

        public DeviceEnumerator(IPConnection ipConnection)
        {
            this.ipConnection = ipConnection;
        }

        public void Dispose()
        {
            Cancel();
        }

        public void Cancel()
        {
            getDeviceCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous enumeration finishes.
        /// </summary>
        public DeviceIndentity[] Enumerate(TimeSpan refreshTimeout)
        {
            return EnumerateAsync(refreshTimeout).GetAwaiter().GetResult();
        }

        public async Task<DeviceIndentity[]> EnumerateAsync(TimeSpan refreshTimeout)
        {
            var devices = new List<DeviceIndentity>();
            var isWaitingForMoreData = true;
            using (getDeviceCancellationTokenSource = new CancellationTokenSource())
            {
                var getDeviceCancellationToken = getDeviceCancellationTokenSource.Token;
                IPConnection.EnumerateEventHandler enumerateHandler = (sender, uid, connectedUid, position, hardwareVersion, firmwareVersion, deviceIdentifier, enumerationType) =>
                {
                    // Any callback, even one skipped below, earns another full refreshTimeout
                    // window of waiting.
                    isWaitingForMoreData = true;
                    // Only answers to the enumeration request count; connect and disconnect
                    // notifications are ignored.
                    if (enumerationType != IPConnection.ENUMERATION_TYPE_AVAILABLE)
                    {
                        return;
                    }

                    var identity = new DeviceIndentity
                    {
                        Uid = uid,
                        ConnectedUid = connectedUid,
                        FirmwareVersion = firmwareVersion.Select(s => (byte)s).ToArray(),
                        DeviceType = (DeviceType)deviceIdentifier,
                        HardwareVersion = hardwareVersion.Select(s => (byte)s).ToArray(),
                        Position = position
                    };
                    // A device answering twice is kept once, and its first answer wins.
                    if (devices.Any(i => i.Uid == identity.Uid))
                    {
                        return;
                    }

                    devices.Add(identity);
                };

                try
                {
                    ipConnection.EnumerateCallback += enumerateHandler;

                    ipConnection.Enumerate();
                    // Example with 0.5 s: answers at 0.1 s and 0.6 s each force another window, so
                    // the loop ends at 1.5 s after the quiet window that starts at 1.0 s.
                    while (isWaitingForMoreData)
                    {
                        isWaitingForMoreData = false;
                        await Task.Delay(refreshTimeout, getDeviceCancellationToken).ConfigureAwait(false);
                    }
                }
                catch
                {
                    // Any exception, including the cancellation raised by Cancel, ends enumeration
                    // with the partial list instead of propagating.
                    return devices.OrderBy(d => d.Position).ToArray();
                }
                finally 
                {
                    ipConnection.EnumerateCallback -= enumerateHandler;
                    // Cleared so a later Cancel finds nothing; the using block still disposes the
                    // source it created.
                    getDeviceCancellationTokenSource = null;
                }
            }

            return devices.OrderBy(d => d.Position).ToArray();
        }
    }
}

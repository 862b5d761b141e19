using System;

namespace GarmeVan.Wifi
{
    /// <summary>A wireless network seen by one WLAN interface, as read by <see cref="WlanManager.Refresh"/>.</summary>
    public sealed class WlanConnection : IEquatable<WlanConnection>
    {
        private readonly Guid interfaceGuid;
        private readonly string profileName;

        public WlanConnection(Guid interfaceGuid, string profileName, string ssid, uint signalStrength, bool isConnected)
        {
            this.interfaceGuid = interfaceGuid;
            this.profileName = profileName ?? string.Empty;
            SSID = ssid;
            SignalStrength = signalStrength;
            IsConnected = isConnected;
        }

        public string SSID { get; }

        /// <summary>The signal quality, 0 to 100.</summary>
        public uint SignalStrength { get; }

        public bool IsConnected { get; }

        /// <summary>The same network on the same interface, in the same connection state.</summary>
        public bool Equals(WlanConnection other)
        {
            return other != null && interfaceGuid == other.interfaceGuid && profileName == other.profileName && SSID == other.SSID && IsConnected == other.IsConnected;
        }

        public override bool Equals(object obj) => Equals(obj as WlanConnection);

        public override int GetHashCode() => interfaceGuid.GetHashCode() ^ (SSID ?? string.Empty).GetHashCode();
    }
}

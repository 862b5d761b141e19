/*
 * Wraps one Windows WiFi scan result as an RPC-exposed network object tied to the adapter wrapper
 * that owns it. Each property reads through to the currently held WiFiAvailableNetwork, and
 * HasSameBssid with UpdateNetwork let a caller match a newer scan result by BSSID and swap it in,
 * so later reads and connects use it. ConnectAsync awaits the owner's underlying adapter and picks
 * a Windows ConnectAsync overload from which of password and ssid are given, converting contract
 * enums to and from the Windows ones.
 */
using System;
using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Common.Contracts.Service;

using Windows.Devices.WiFi;
using Windows.Security.Credentials;

using WiFiConnectionMethod = GarmeVan.Common.Contracts.Service.WiFiConnectionMethod;
using WiFiConnectionStatus = GarmeVan.Common.Contracts.Service.WiFiConnectionStatus;
using WiFiReconnectionKind = GarmeVan.Common.Contracts.Service.WiFiReconnectionKind;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanWiFiAvailableNetwork : RPCLifeTimeAwareInstance, IWiFiAvailableNetwork
    {
        /// <summary>
        /// Not readonly because UpdateNetwork replaces it.
        /// </summary>
        private WiFiAvailableNetwork availableNetwork;
        private readonly GarmeVanWiFiAdapter owner;

        public GarmeVanWiFiAvailableNetwork(GarmeVanWiFiAdapter owner, WiFiAvailableNetwork availableNetwork)
        {
            this.owner = owner;
            this.availableNetwork = availableNetwork;
        }


        public IWiFiAdapter Adapter => this.owner;

        public string Ssid => this.availableNetwork.Ssid;

        public string Bssid => this.availableNetwork.Bssid;

        public double NetworkRssiInDecibelMilliwatts => this.availableNetwork.NetworkRssiInDecibelMilliwatts;

        public byte SignalBars => this.availableNetwork.SignalBars;

        /// <summary>
        /// Enum casts keep the numeric value, so the contract enum must number its members like the
        /// Windows enum for this and the other casts here.
        /// </summary>
        public NetworkAuthenticationType AuthenticationType => (NetworkAuthenticationType)this.availableNetwork.SecuritySettings.NetworkAuthenticationType;

        /// <summary>
        /// A network broadcasting an empty SSID is treated as hidden.
        /// </summary>
        public bool IsHidden => this.Ssid == string.Empty;

        public bool IsPasswordProtected
        {
            get
            {
                // Hidden networks count as protected whatever their authentication type, since
                // connecting needs an SSID and ConnectAsync then requires a password.
                if (this.IsHidden)
                {
                    return true;
                }

                switch (this.AuthenticationType)
                {
                    case NetworkAuthenticationType.Open80211:
                    case NetworkAuthenticationType.Unknown:
                    case NetworkAuthenticationType.None:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public async Task<WiFiConnectionStatus> ConnectAsync(WiFiReconnectionKind reconnectionKind, string password = null, string ssid = null, WiFiConnectionMethod connectionMethod = WiFiConnectionMethod.Default)
        {
            // An ssid with no password is rejected, while a password with no ssid is allowed.
            if (!string.IsNullOrEmpty(ssid) && string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Password must be provided when connectiong to a non discoverable network.");
            }

            var adapter = await this.owner.GetAdapterTask();

            WiFiConnectionResult result = null;
            // Example: password "x" and ssid null skip the first two branches and use the
            // credential-only overload.
            if (string.IsNullOrEmpty(password))
            {
                result = await adapter.ConnectAsync(this.availableNetwork, (Windows.Devices.WiFi.WiFiReconnectionKind)reconnectionKind);
            }
            else if (!string.IsNullOrEmpty(ssid))
            {
                result = await adapter.ConnectAsync(this.availableNetwork, (Windows.Devices.WiFi.WiFiReconnectionKind)reconnectionKind, new PasswordCredential { Password = password }, ssid, (Windows.Devices.WiFi.WiFiConnectionMethod)connectionMethod);
            }
            else
            {
                result = await adapter.ConnectAsync(this.availableNetwork, (Windows.Devices.WiFi.WiFiReconnectionKind)reconnectionKind, new PasswordCredential { Password = password });
            }

            return (WiFiConnectionStatus)result.ConnectionStatus;
        }

        internal bool HasSameBssid(WiFiAvailableNetwork availableNetwork)
        {
            return availableNetwork.Bssid == this.availableNetwork.Bssid;
        }

        internal void UpdateNetwork(WiFiAvailableNetwork availableNetwork)
        {
            this.availableNetwork = availableNetwork;
        }
    }
}

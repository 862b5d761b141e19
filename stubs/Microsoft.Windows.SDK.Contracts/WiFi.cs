// Stand-in for Windows.Devices.WiFi, Windows.Networking.Connectivity and
// Windows.Security.Credentials (WinRT, Windows SDK contracts): the members the service's Wi-Fi module calls.
// Wi-Fi hardware is a device this host does not have: access is allowed and the device search finds no
// adapter (DeviceInformation, SmartCards.cs); opening an adapter by id fails. Asynchronous WinRT operations are plain tasks here (AsTask()).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<T> AsTask<T>(this Task<T> operation) => operation;
    }
}

namespace Windows.Security.Credentials
{
    public class PasswordCredential
    {
        public string Password { get; set; }
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkAuthenticationType { None, Unknown, Open80211, SharedKey80211, Wpa, WpaPsk, WpaNone, Rsna, RsnaPsk, Ihv }

    public class NetworkSecuritySettings
    {
        public NetworkAuthenticationType NetworkAuthenticationType { get; set; }
    }

    public class WlanConnectionProfileDetails
    {
        public string Ssid { get; set; }
        public string GetConnectedSsid() => Ssid;
    }

    public class ConnectionProfile
    {
        public bool IsWlanConnectionProfile => WlanConnectionProfileDetails != null;
        public WlanConnectionProfileDetails WlanConnectionProfileDetails { get; set; }
    }

    public class NetworkAdapter
    {
        public ConnectionProfile ConnectedProfile { get; set; }
        public Task<ConnectionProfile> GetConnectedProfileAsync() => Task.FromResult(ConnectedProfile);
    }
}

namespace Windows.Devices.WiFi
{
    using Windows.Networking.Connectivity;
    using Windows.Security.Credentials;

    public enum WiFiAccessStatus { Unspecified, Allowed, DeniedByUser, DeniedBySystem }
    public enum WiFiReconnectionKind { Automatic, Manual }
    public enum WiFiConnectionMethod { Default, WpsPin, WpsPushButton }
    public enum WiFiConnectionStatus { UnspecifiedFailure, Success, AccessRevoked, InvalidCredential, NetworkNotAvailable, Timeout, UnsupportedAuthenticationProtocol }

    public class WiFiAvailableNetwork
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public double NetworkRssiInDecibelMilliwatts { get; set; }
        public byte SignalBars { get; set; }
        public NetworkSecuritySettings SecuritySettings { get; set; } = new NetworkSecuritySettings();
    }

    public class WiFiNetworkReport
    {
        public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; set; } = new WiFiAvailableNetwork[0];
    }

    public class WiFiConnectionResult
    {
        public WiFiConnectionStatus ConnectionStatus { get; set; }
    }

    public class WiFiAdapter
    {
        public static Task<WiFiAccessStatus> RequestAccessAsync() => Task.FromResult(WiFiAccessStatus.Allowed);

        public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"{WiFiAdapter}\"";

        public static Task<WiFiAdapter> FromIdAsync(string deviceId)
            => Task.FromException<WiFiAdapter>(new ArgumentException("No Wi-Fi adapter with id " + deviceId + " on this host."));

        public WiFiNetworkReport NetworkReport { get; } = new WiFiNetworkReport();
        public NetworkAdapter NetworkAdapter { get; } = new NetworkAdapter();

        public Task ScanAsync() => Task.CompletedTask;

        public void Disconnect() => NetworkAdapter.ConnectedProfile = null;

        public Task<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind)
            => Task.FromResult(new WiFiConnectionResult { ConnectionStatus = WiFiConnectionStatus.NetworkNotAvailable });

        public Task<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind, PasswordCredential passwordCredential)
            => ConnectAsync(availableNetwork, reconnectionKind);

        public Task<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind, PasswordCredential passwordCredential, string ssid, WiFiConnectionMethod connectionMethod)
            => ConnectAsync(availableNetwork, reconnectionKind);
    }
}

namespace GarmeVan.Common.Contracts.Service
{
    // Values of Windows.Networking.Connectivity.NetworkAuthenticationType, which 004 casts from.
    public enum NetworkAuthenticationType
    {
        None = 0,
        Unknown = 1,
        Open80211 = 2,
        SharedKey80211 = 3,
        Wpa = 4,
        WpaPsk = 5,
        WpaNone = 6,
        Rsna = 7,
        RsnaPsk = 8,
        Ihv = 9
    }

    // Values of Windows.Devices.WiFi.WiFiConnectionStatus, which 004 casts from.
    public enum WiFiConnectionStatus
    {
        UnspecifiedFailure = 0,
        Success = 1,
        AccessRevoked = 2,
        InvalidCredential = 3,
        NetworkNotAvailable = 4,
        Timeout = 5,
        UnsupportedAuthenticationProtocol = 6
    }
}

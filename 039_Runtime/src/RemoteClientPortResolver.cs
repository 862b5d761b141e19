/*
 * Reads the remote client port from a value under a local-machine registry key, with 5900 as the
 * fallback.
 */
using Microsoft.Win32;
using GarmeVan.SiteRemote;

/// <summary>
///     Resolves the port of the remote client from the registry.
/// </summary>
internal sealed class RemoteClientPortResolver : IRemoteClientPortResolver
{
    /// <summary>The port remote client should use when connecting.</summary>
    public int Port
    {
        get
        {
            const int defaultPort = 5900;

            // The key is opened read-only and disposed after the read.
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.aud(-1276470178)))
            {
                if (registryKey == null)
                    return defaultPort;

                object value = registryKey.GetValue(StringTable.aud(-1276462270), defaultPort);

                // Only an int value, such as a DWORD gives, is used. A missing key, a missing
                // value or a value of another type all give 5900.
                if (value is int && (int)value is var intValue)
                    return intValue;

                return defaultPort;
            }
        }
    }
}

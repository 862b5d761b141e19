using Microsoft.Win32;
using GarmeVan.SiteRemote;

/// <summary>
/// Resolves the remote client port from the registry
/// </summary>
internal sealed class RegistryPortResolver : IRemoteClientPortResolver
{
    /// <summary>
    /// Gets the port the remote client writes to the registry value "RemoteClientContactPort".
    /// If the value cannot be determined, 5900 is returned
    /// </summary>
    public int Port
    {
        get
        {
            using (RegistryKey remoteKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DRALEVIO\GarmeVan"))
            {
                if (remoteKey != null)
                {
                    object keyValue = remoteKey.GetValue("RemoteClientContactPort", 5900);
                    return (keyValue is int ? (int)keyValue : 5900);
                }
            }

            return 5900;
        }
    }
}

/*
 * Reads the remote client contact port from the local machine registry on every Port access, with
 * 5900 as the default.
 */
using Microsoft.Win32;
using GarmeVan.SiteRemote;

sealed class RegistryPortResolver : IRemoteClientPortResolver
{
	public int Port
	{
		get
		{
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\DRALEVIO\\GarmeVan"))
			{
				object port = registryKey?.GetValue("RemoteClientContactPort", 5900);
				// A missing key gives null, and a non-DWORD value is not an int; both fall back to
				// 5900.
				if (!(port is int))
				{
					return 5900;
				}
				return (int)port;
			}
		}
	}
}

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
				object obj = registryKey?.GetValue("RemoteClientContactPort", 5900);
				if (!(obj is int))
				{
					return 5900;
				}
				return (int)obj;
			}
		}
	}
}

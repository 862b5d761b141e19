namespace GarmeVan.Configuration;

/// <summary>
/// Holds one independent flag per storage kind, such as cookies, local storage and caches;
/// LogoutConfig exposes it through its Storages property.
/// </summary>
public class LogoutStoragesBaseConfig
{
	public bool AppCache { get; set; }

	public bool CacheStorage { get; set; }

	public bool Cookies { get; set; }

	public bool FileSystem { get; set; }

	public bool IndexDb { get; set; }

	public bool LocalStorage { get; set; }

	public bool ServiceWorkers { get; set; }

	public bool ShaderCache { get; set; }

	public bool WebSql { get; set; }
}

using System.IO;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;

internal sealed partial class ContentService
{
	/// <summary>Stores a project configuration under its name (one file per name) when it differs; true when it changed.</summary>
	private bool UpdateConfig(string name, JObject data)
	{
		if (this._configurations.TryGetValue(name, out var existing) && JToken.DeepEquals(existing.Data, data))
		{
			return false;
		}
		var configuration = new ContentProjectConfiguration { Data = data, Version = System.Guid.NewGuid() };
		this._configurations[name] = configuration;
		this.WriteProjectConfiguration(configuration, Path.Combine(GARMEVAN_DATA_DIRECTORY, name + ".json"));
		return true;
	}
}

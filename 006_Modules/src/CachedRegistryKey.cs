/*
 * Interns registry key objects by path, so each path, ignoring case, maps to one shared instance,
 * including keys the base class creates through CreateInstanceFromPath.
 */
using System.Collections.Generic;
using GarmeVan.Common.Registry;
using GarmeVan.Common.Contracts;

internal sealed partial class CachedRegistryKey : GarmeVan.Common.Registry.GarmeVanRegistryKey
{
    private static readonly System.Collections.Generic.Dictionary<string, IRegistryKey> cache = new System.Collections.Generic.Dictionary<string, IRegistryKey>();

    private CachedRegistryKey(string path) : base(path)
    {
    }

    internal static IRegistryKey GetCachedKey(string name)
    {
        lock (cache)
        {
            // Lowercasing makes "Software\A" and "SOFTWARE\a" one entry; the casing of the first
            // caller's name is kept as the key's path.
            string key = name.ToLowerInvariant();
            if (cache.TryGetValue(key, out var value))
            {
                return value;
            }

            value = new CachedRegistryKey(name);
            cache.Add(key, value);
            return value;
        }
    }

    protected override IRegistryKey CreateInstanceFromPath(string path)
    {
        return GetCachedKey(path);
    }
}

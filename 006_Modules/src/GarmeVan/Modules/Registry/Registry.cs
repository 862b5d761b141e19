/*
 * Hands out registry keys through CachedRegistryKey.GetCachedKey, either for two fixed roots named
 * by StringResolver strings or for a caller-given path; each property read repeats the lookup.
 */
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Registry;

namespace GarmeVan.Modules.Registry
{
    public class Registry : IRegistry
    {
        public IRegistryKey CurrentUser => CachedRegistryKey.GetCachedKey(StringResolver.GetString(-1889629665));

        public IRegistryKey LocalMachine => CachedRegistryKey.GetCachedKey(StringResolver.GetString(-1889629593));

        public IRegistryKey FromPath(string path)
        {
            return CachedRegistryKey.GetCachedKey(path);
        }
    }
}

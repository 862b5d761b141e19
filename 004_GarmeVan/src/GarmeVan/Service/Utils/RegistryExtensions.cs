/*
 * Extends RegistryKey so that a null value deletes the named value, ignoring its absence, while
 * any other value is written.
 */
using Microsoft.Win32;

namespace GarmeVan.Service.Utils
{
    public static class RegistryExtensions
    {
        public static void SetOrDeleteValue(this RegistryKey key, string name, object value)
        {
            if (value == null)
                key.DeleteValue(name, throwOnMissingValue: false);
            else
                key.SetValue(name, value);
        }
    }
}

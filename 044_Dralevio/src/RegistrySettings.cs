/*
 * Reads and writes registry values in the 64-bit view, addressed by a path whose first segment
 * names the hive. Each call splits that path with GetHiveAndPath, opens the base key and then the
 * subkey, and disposes both before returning. Reads return null instead of throwing when the key,
 * the value or the expected type is missing.
 */
using Microsoft.Win32;
using GarmeVan.Remote.Client;
using System;

internal sealed class RegistrySettings : ILocalSettings
{
    public RegistrySettings()
    {
    }

    string ILocalSettings.ReadString(string key, string name)
    {
        return ReadValue(key, name, RegistryView.Registry64) as string;
    }

    public void WriteString(string key, string name, string value)
    {
        WriteValue(key, name, value, RegistryView.Registry64);
    }

    byte[] ILocalSettings.ReadBinary(string key, string name)
    {
        return ReadValue(key, name, RegistryView.Registry64) as byte[];
    }

    void ILocalSettings.WriteBinary(string key, string name, byte[] value)
    {
        WriteValue(key, name, value, RegistryView.Registry64);
    }

    void ILocalSettings.WriteDword(string key, string name, uint value)
    {
        WriteValue(key, name, value, RegistryView.Registry64);
    }

    private static void GetHiveAndPath(string registryPath, out RegistryHive hive, out string path)
    {
        Microsoft.Requires.NotNullOrEmpty(registryPath, nameof(registryPath));

        // Example: "LocalMachine\Software\App" gives the hive name "LocalMachine" and the path
        // "Software\App"; a path with no backslash is taken whole as the hive name and leaves an
        // empty subkey path.
        var separatorIndex = registryPath.IndexOf('\\');
        var hiveName = separatorIndex != -1 ? registryPath.Substring(0, separatorIndex) : registryPath;

        hive = ParseHive(hiveName);
        path = registryPath.Substring(hiveName.Length).TrimStart('\\');
    }

    private static object ReadValue(string registryPath, string name, RegistryView registryView)
    {
        GetHiveAndPath(registryPath, out var hive, out var path);

        using var rootKey = RegistryKey.OpenBaseKey(hive, registryView);
        // Opened read-only; a missing subkey yields null.
        using var key = rootKey.OpenSubKey(path, false);
        if (key is null)
            return null;

        return key.GetValue(name);
    }

    private static void WriteValue(string registryPath, string name, object value, RegistryView registryView)
    {
        GetHiveAndPath(registryPath, out var hive, out var path);

        using var rootKey = RegistryKey.OpenBaseKey(hive, registryView);
        // The subkey is created only when there is a value to write, so deleting from a missing
        // key creates nothing.
        using var key = rootKey.OpenSubKey(path, true) ?? (value != null ? rootKey.CreateSubKey(path, true) : null);

        // A null value deletes the named value, without error when the value or its key is absent.
        if (value != null)
        {
            var valueType = value.GetType();
            // The runtime type picks the registry value kind; types other than byte[], string and
            // uint are not written.
            if (valueType == typeof(byte[]))
                key.SetValue(name, value, RegistryValueKind.Binary);
            else if (valueType == typeof(string))
                key.SetValue(name, value, RegistryValueKind.String);
            else if (valueType == typeof(uint))
                key.SetValue(name, value, RegistryValueKind.DWord);
        }
        else
            key?.DeleteValue(name, false);
    }

    internal static RegistryHive ParseHive(string name)
    {
        // Matching is exact and case-sensitive against the RegistryHive member names, so
        // "HKEY_LOCAL_MACHINE" or "localmachine" are rejected.
        switch (name)
        {
            case nameof(RegistryHive.ClassesRoot):
                return RegistryHive.ClassesRoot;
            case nameof(RegistryHive.CurrentUser):
                return RegistryHive.CurrentUser;
            case nameof(RegistryHive.LocalMachine):
                return RegistryHive.LocalMachine;
            case nameof(RegistryHive.Users):
                return RegistryHive.Users;
            case nameof(RegistryHive.PerformanceData):
                return RegistryHive.PerformanceData;
            case nameof(RegistryHive.CurrentConfig):
                return RegistryHive.CurrentConfig;
            default:
                throw new ArgumentException("Invalid registry hive name", nameof(name));
        }
    }
}

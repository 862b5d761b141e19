using JsonRPC;
using Microsoft.Win32;

namespace GarmeVan.Common.Contracts
{
    /// <summary>A registry key handed out over RPC (GarmeVanRegistryKey; 004 GarmeVanServiceRegistryKey, 006 Registry).</summary>
    [RPC("garmeVan.registryKey")]
    public interface IRegistryKey : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Forever)]
        string Path { get; }

        [RPC(CacheType = CacheType.Forever)]
        string KeyName { get; }

        [RPC]
        bool Exists { get; }

        [RPC]
        void DeleteSubKeyTree(string subKey);

        [RPC]
        IRegistryKey GetParent();

        [RPC]
        IRegistryKey[] GetSubKeys();

        [RPC]
        IRegistryKey CreateSubKey(string subKeyName);

        [RPC]
        IRegistryKey GetSubKey(string subKey);

        [RPC]
        string[] GetSubKeyNames();

        [RPC]
        void Delete();

        [RPC]
        object GetValue(string valueName, object defaultValue = null);

        [RPC]
        void SetValue(string valueName, object value);

        [RPC]
        void DeleteValue(string valueName);

        [RPC]
        string[] GetValueNames();

        [RPC]
        RegistryValueKind GetValueKind(string valueName);

        [RPC]
        bool GetBoolValue(string valueName, bool defaultValue);

        [RPC]
        void SetBoolValue(string valueName, bool value);

        [RPC]
        long GetLongValue(string valueName, long defaultValue);

        [RPC]
        void SetLongValue(string valueName, long value);

        [RPC]
        string GetStringValue(string valueName, string defaultValue);

        [RPC]
        void SetStringValue(string valueName, string value);

        [RPC]
        byte[] GetByteArrayValue(string valueName, byte[] defaultValue);

        [RPC]
        void SetByteArrayValue(string valueName, byte[] value);

        [RPC]
        int GetIntValue(string valueName, int defaultValue);

        [RPC]
        void SetIntValue(string valueName, int value);
    }
}

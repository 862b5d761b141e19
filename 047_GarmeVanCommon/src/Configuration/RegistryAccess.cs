/*
 * Exposes the application's stored settings and a few Windows settings as static properties backed
 * by the registry. Each property names a full path beginning with HKEY_LOCAL_MACHINE\ or
 * HKEY_CURRENT_USER\. The string-path helpers strip that prefix, pick the hive, and open it in the
 * registry view chosen once in the static constructor. Typed getters sit on one untyped read that
 * returns a default when the key or value is absent. Typed setters sit on one untyped write that
 * creates the key, deletes the value for null, and flushes.
 */
namespace GarmeVan.Common.Configuration
{
    using Microsoft.Win32;
    using System;
    using System.Globalization;
    using static GarmeVan.Common.LazyValue;

    public static partial class RegistryAccess
    {
        #region fields
        /// <summary>
        /// Set once per process, so every open in this class uses the same 32- or 64-bit view.
        /// </summary>
        private static readonly RegistryView view;
        #endregion
        #region constructors
        private static readonly LazyValueHost lazyValueHost;

        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the view matches the
        /// process's own bitness rather than the operating system's.
        /// </summary>
        static RegistryAccess()
        {
            lazyValueHost = new LazyValueHost();

            if (IntPtr.Size == 4) /* 32-bit process */
            {
                view = RegistryView.Registry32;
            }
            else /* 64-bit process */
            {
                view = RegistryView.Registry64;
            }
        }
        #endregion
        #region properties
        /// <summary>
        /// A read-only Windows policy value; when it is absent the result is false, the bool
        /// default.
        /// </summary>
        public static bool IsUACEnabled => GetBoolRegistryValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\System", @"EnableLUA");

        public static bool NeedForcedCacheClear
        {
            get => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"NeedForcedCacheClear");
            set => SetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"NeedForcedCacheClear", value);
        }

        public static bool HasInitializedUserProfile
        {
            get => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"NoProfileSetup");
            set => SetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"NoProfileSetup", value);
        }

        /// <summary>
        /// Checks only that the Desktop key exists; no value under it is read.
        /// </summary>
        public static bool IsUserProfileInitializationCompleted => HasRegistryValue(@"HKEY_CURRENT_USER\Control Panel\Desktop");

        public static GarmeVanRunMode RunMode
        {
            // Stored as a DWORD; the enum's Default member is returned when the value is missing.
            get => (GarmeVanRunMode)GetIntRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"RunMode", (int)GarmeVanRunMode.Default);
            set => SetIntRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"RunMode", (int)value);
        }

        public static bool HasExitedSuccessfully
        {
            // Defaults to true, so a machine with no stored value counts as having exited cleanly.
            get => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"ExitSuccessful", true);
            set => SetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"ExitSuccessful", value);
        }

        public static long RuntimeTimestamp
        {
            // Stored as a string, not a QWORD; see GetLongRegistryValue.
            get => GetLongRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"RuntimeTimestamp");
            set => SetLongRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"RuntimeTimestamp", value);
        }

        public static float? ClientSpecificInitialPlaybackVolumeOverride
        {
            // Stored as an invariant-culture string; a missing value yields null.
            get => GetNullableRegistryValue<float>(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"SoftwareVolumeDefault");
            set => SetNullableRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"SoftwareVolumeDefault", value);
        }

        public static string ClientSpecificDefaultPlaybackDeviceId
        {
            get => GetStringRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"SoftwareVolumeDefaultDeviceId");
            set => SetStringRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan\Branding", @"SoftwareVolumeDefaultDeviceId", value);
        }

        /// <summary>
        /// Unlike the plain properties, reads through LazyValue.Get on the shared lazyValueHost,
        /// keyed by the value name.
        /// </summary>
        public static bool IsBeta => LazyValue.Get(lazyValueHost, () => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"IsBeta"), @"IsBeta");

        public static bool KeyboardBlockDuringStartup
        {
            get => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"KeyboardBlockDuringStartup");
            set => SetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"KeyboardBlockDuringStartup", value);
        }

        public static bool ShouldLogRPC => LazyValue.Get(lazyValueHost, () => GetBoolRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"RPCLog"), @"RPCLog");

        /// <summary>
        /// A REG_BINARY value returned as raw bytes; null when missing.
        /// </summary>
        public static byte[] ServerPublicKey => GetBinaryRegistryValue(@"HKEY_CURRENT_USER\Software\GarmeVan", @"SKT_DATA_SERVER_PUBLICKEY");
        #endregion

        #region methods
        /// <summary>
        /// Treats only the integer 1 as true; a missing value uses defaultValue mapped to 1 or 0.
        /// The stored value must be a DWORD, because it is unboxed straight to int.
        /// </summary>
        private static bool GetBoolRegistryValue(string subKey, string name, bool defaultValue = false)
        {
            return ((int)GetRegistryValue(subKey, name, (defaultValue ? 1 : 0))) == 1;
        }

        private static void SetBoolRegistryValue(string subKey, string name, bool value)
        {
            SetRegistryValue(subKey, name, (value ? 1 : 0));
        }

        /// <summary>
        /// Round-trips through a string. A missing value yields the text of defaultValue, which
        /// parses back, and unparsable text such as "abc" also returns defaultValue.
        /// </summary>
        private static long GetLongRegistryValue(string subKey, string name, long defaultValue = 0)
        {
            var valueString = GetStringRegistryValue(subKey, name, defaultValue.ToString());

            if (long.TryParse(valueString, out long result))
            {
                return result;
            }
            else
            {
                return defaultValue;
            }
        }

        private static void SetLongRegistryValue(string subKey, string name, long value)
        {
            SetStringRegistryValue(subKey, name, value.ToString());
        }

        private static string GetStringRegistryValue(string subKey, string name, string defaultValue = null)
        {
            return (string)GetRegistryValue(subKey, name, defaultValue);
        }

        private static void SetStringRegistryValue(string subKey, string name, string value)
        {
            SetRegistryValue(subKey, name, value);
        }

        private static byte[] GetBinaryRegistryValue(string subKey, string name, byte[] defaultValue = null)
        {
            return (byte[])GetRegistryValue(subKey, name, defaultValue);
        }

        private static void SetBinaryRegistryValue(string subKey, string name, byte[] value)
        {
            SetRegistryValue(subKey, name, value);
        }

        private static int GetIntRegistryValue(string subKey, string name, int defaultValue = 0)
        {
            return (int)GetRegistryValue(subKey, name, defaultValue);
        }

        private static void SetIntRegistryValue(string subKey, string name, int value)
        {
            SetRegistryValue(subKey, name, value);
        }

        /// <summary>
        /// Passes the NullValue sentinel as the read default, so an absent value can be told apart
        /// and mapped to defaultValue. Otherwise the text is converted to T with the invariant
        /// culture, so "0.5" becomes 0.5f regardless of locale.
        /// </summary>
        private static T? GetNullableRegistryValue<T>(string subKey, string name, T? defaultValue = null) where T : struct, IConvertible
        {
            string valueString = GetStringRegistryValue(subKey, name, NullValue);

            if (valueString == NullValue)
            {
                return defaultValue;
            }
            else if (valueString == null)
            {
                return default;
            }

            return (T)Convert.ChangeType(valueString, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null value deletes the registry value, which the getter's missing case maps back to
        /// null.
        /// </summary>
        private static void SetNullableRegistryValue<T>(string subKey, string name, T? value) where T : struct, IConvertible
        {
            if (!value.HasValue)
            {
                SetStringRegistryValue(subKey, name, null);
            }
            else
            {
                string valueString = (string)Convert.ChangeType(value.Value, typeof(string), CultureInfo.InvariantCulture);
                SetStringRegistryValue(subKey, name, valueString);
            }
        }

        /// <summary>
        /// Routes by hive prefix: HKEY_CURRENT_USER\Software\GarmeVan becomes subkey
        /// Software\GarmeVan under CurrentUser. Remove(0, length) takes the prefix length off the
        /// front, so paths must begin with the prefix. Any other root throws
        /// InvalidOperationException.
        /// </summary>
        private static object GetRegistryValue(string subKey, string name, object defaultValue)
        {
            if (subKey.Contains(@"HKEY_LOCAL_MACHINE\"))
            {
                subKey = subKey.Remove(0, @"HKEY_LOCAL_MACHINE\".Length);
                return GetRegistryValue(RegistryHive.LocalMachine, subKey, name, defaultValue);
            }
            else if (subKey.Contains(@"HKEY_CURRENT_USER\"))
            {
                subKey = subKey.Remove(0, @"HKEY_CURRENT_USER\".Length);
                return GetRegistryValue(RegistryHive.CurrentUser, subKey, name, defaultValue);
            }

            throw new InvalidOperationException($@"Unexpected registry key {subKey}, expecting key starting with either 'HKEY_LOCAL_MACHINE' or 'HKEY_CURRENT_USER'");
        }

        private static object GetRegistryValue(RegistryHive root, string subKey, string name, object defaultValue)
        {
            // OpenSubKey opens the key read-only and returns null for a missing key. The
            // null-conditional operator and ?? then give defaultValue for either a missing key or
            // a missing value. Both keys are disposed on return.
            using (var baseKey = RegistryKey.OpenBaseKey(root, view))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key?.GetValue(name) ?? defaultValue;
            }
        }

        private static bool HasRegistryValue(string subKey)
        {
            if (subKey.Contains(@"HKEY_LOCAL_MACHINE\"))
            {
                subKey = subKey.Remove(0, @"HKEY_LOCAL_MACHINE\".Length);
                return HasRegistryValue(RegistryHive.LocalMachine, subKey);
            }
            else if (subKey.Contains(@"HKEY_CURRENT_USER\"))
            {
                subKey = subKey.Remove(0, @"HKEY_CURRENT_USER\".Length);
                return HasRegistryValue(RegistryHive.CurrentUser, subKey);
            }

            throw new InvalidOperationException($@"Unexpected registry key {subKey}, expecting key starting with either 'HKEY_LOCAL_MACHINE' or 'HKEY_CURRENT_USER'");
        }

        private static bool HasRegistryValue(RegistryHive root, string subKey)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(root, view))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                // Tests only that the key exists, so an empty key still counts.
                return key != null;
            }
        }

        private static void SetRegistryValue(string subKey, string name, object value)
        {
            if (subKey.Contains(@"HKEY_LOCAL_MACHINE\"))
            {
                subKey = subKey.Remove(0, @"HKEY_LOCAL_MACHINE\".Length);
                SetRegistryValue(RegistryHive.LocalMachine, subKey, name, value);
            }
            else if (subKey.Contains(@"HKEY_CURRENT_USER\"))
            {
                subKey = subKey.Remove(0, @"HKEY_CURRENT_USER\".Length);
                SetRegistryValue(RegistryHive.CurrentUser, subKey, name, value);
            }
            else
            {
                throw new InvalidOperationException($@"Unexpected registry key {subKey}, expecting key starting with either 'HKEY_LOCAL_MACHINE' or 'HKEY_CURRENT_USER'");
            }
        }

        /// <summary>
        /// CreateSubKey opens the key writable and creates any missing parents, so writes succeed
        /// on first run.
        /// </summary>
        private static void SetRegistryValue(RegistryHive root, string subKey, string name, object value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(root, view))
            using (var key = baseKey.CreateSubKey(subKey))
            {
                if (key != null)
                {
                    if (value == null)
                    {
                        // DeleteValue(name) throws when the value is absent, so it is checked
                        // first; clearing an already-missing value does nothing.
                        if (key.GetValue(name) != null)
                        {
                            key.DeleteValue(name);
                        }
                    }
                    else
                    {
                        key.SetValue(name, value);
                    }

                    // Flush commits the change to the hive before the key is disposed.
                    key.Flush();
                }
            }
        }
        #endregion
    }
}

/*
 * Reads and writes keyboard-block settings under the HKLM key
 * SOFTWARE\Provider\GarmeVan\KeyboardDriver. These are a startup full-block flag kept through
 * RegistryAccess, a table of 64 specialized combos and a pair of emergency combos. Each combo is
 * four consecutive bytes in a binary value, one byte per ScanCode, so the specialized table is 256
 * bytes and the emergency pair is 8. The combo setters check their input before opening the key,
 * write the whole value at once, then call ReloadDriverSettingsFromRegistry so the driver picks up
 * the change.
 */
using System;
using System.Linq;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.KeyboardDriver
{
    public class KeyboardDriverForAdminAccess : KeyboardDriver
    {
        /// <summary>
        /// The getter and the Enable/Disable pair only touch
        /// RegistryAccess.KeyboardBlockDuringStartup; none of them calls
        /// ReloadDriverSettingsFromRegistry.
        /// </summary>
        public bool IsFullKeyboardBlockOnStartup
        {
            get { return RegistryAccess.KeyboardBlockDuringStartup; }
        }

        public void EnableFullKeyboardBlockOnStartup()
        {
            RegistryAccess.KeyboardBlockDuringStartup = true;
        }

        public void DisableFullKeyboardBlockOnStartup()
        {
            RegistryAccess.KeyboardBlockDuringStartup = false;
        }

        public KeyCombo[] SpecializedKeyBlockCombos
        {
            get
            {
                // Builds a fresh KeyCombo for each of the 64 slots; the loop below then writes
                // Keys[0..3] of each, so it relies on a new KeyCombo already having at least four
                // keys.
                var specializedKeyBlocks = new KeyCombo[64].Select(a => new KeyCombo()).ToArray();
                // CreateSubKey opens the key or creates it when absent, so reading also needs
                // write access to HKLM.
                using (var combos = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Provider\\GarmeVan\\KeyboardDriver"))
                {
                    const string comboKeyName = "SpecializedKeyBlocks";
                    // A missing value falls back to 256 bytes, enough for all 64 combos; a value
                    // stored as another registry kind fails the byte[] cast.
                    var registryValue = (byte[])(combos.GetValue(comboKeyName, new byte[256]));

                    // Only whole groups of four are read: a 10-byte value fills combos 0 and 1 and
                    // ignores the last two bytes, while a value over 256 bytes runs past slot 63
                    // and throws.
                    for (var i = 0; i < registryValue.Length / 4; i++)
                    {
                        for (var j = 0; j < 4; j++)
                        {
                            // Byte i*4+j becomes key j of combo i, so bytes 8 to 11 fill combo 2.
                            specializedKeyBlocks[i].Keys[j] = (ScanCode)registryValue[i * 4 + j];
                        }
                    }
                }
                return specializedKeyBlocks;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                using (var combosKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Provider\\GarmeVan\\KeyboardDriver"))
                {
                    var byteArray = new System.Collections.Generic.List<byte>();

                    // Always writes exactly 64 combos: given 3, slots 3 to 63 are padded with new
                    // KeyCombo(), and entries past 64 are dropped.
                    for (int i = 0; i < 64; i++)
                    {
                        var currentKeyCombo = (i < value.Length) ? value[i] : new KeyCombo();

                        // Throws before SetValue runs, so a bad combo leaves the stored table
                        // unchanged.
                        if (currentKeyCombo.Keys.Length != 4)
                        {
                            throw new ArgumentOutOfRangeException(nameof(value));
                        }

                        byteArray.AddRange(currentKeyCombo.Keys.Select(a => (byte)a));
                    }

                    combosKey.SetValue("SpecializedKeyBlocks", byteArray.ToArray(), Microsoft.Win32.RegistryValueKind.Binary);
                }

                // Reloads unconditionally, unlike the emergency setter, which checks
                // IsDriverActive first.
                ReloadDriverSettingsFromRegistry();
            }
        }

        /// <summary>The driver's emergency combos when none are stored: two empty combos, as EmergencyKeyCombos reads an empty registry.</summary>
        public KeyCombo[] DefaultEmergencyKeyCombos => new[] { new KeyCombo(), new KeyCombo() };

        public KeyCombo[] EmergencyKeyCombos
        {
            get
            {
                var keyboardDriverKeyName = "SOFTWARE\\Provider\\GarmeVan\\KeyboardDriver";
                KeyCombo[] result = new KeyCombo[] { new KeyCombo(), new KeyCombo() };

                using (var combosKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyboardDriverKeyName))
                {
                    const string emergencyCombosKeyName = "EmergencyKeyCombos";
                    // Bytes 0 to 3 form the first combo and bytes 4 to 7 the second; a 6-byte
                    // value yields combos of 4 and 2 keys, and bytes past 8 are ignored.
                    var registryValue = (byte[])(combosKey.GetValue(emergencyCombosKeyName, new byte[8]));

                    result[0].Keys = registryValue
                        .Take(4)
                        .Select(a => (ScanCode)a)
                        .ToArray();

                    result[1].Keys = registryValue
                        .Skip(4)
                        .Take(4)
                        .Select(a => (ScanCode)a)
                        .ToArray();
                }

                return result;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // The checks run in order (null array, exactly two combos, non-null Keys, four
                // keys each), all before the registry is opened.
                if (value.Length != 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (value[0].Keys == null || value[1].Keys == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value[0].Keys.Length != 4 || value[1].Keys.Length != 4)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                using (var combosKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Provider\\GarmeVan\\KeyboardDriver"))
                {
                    var byteArray = new System.Collections.Generic.List<byte>();

                    // Produces the same 8-byte layout the getter splits apart.
                    byteArray.AddRange(value[0].Keys.Select(a => (byte)a));
                    byteArray.AddRange(value[1].Keys.Select(a => (byte)a));

                    combosKey.SetValue("EmergencyKeyCombos", byteArray.ToArray(), Microsoft.Win32.RegistryValueKind.Binary);
                }

                if (IsDriverActive)
                {
                    ReloadDriverSettingsFromRegistry();
                }
            }
        }

    }
}

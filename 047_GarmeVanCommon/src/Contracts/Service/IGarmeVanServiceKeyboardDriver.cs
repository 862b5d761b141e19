/*
 * RPC contract for the service's keyboard driver. It holds key-combination sets for specialized
 * blocking and emergency use, switches specialized and full keyboard blocking on and off, controls
 * full blocking at startup, and reloads driver settings from the registry or defaults. ScanCode is
 * added to the JavaScript proxy.
 */
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.keyboardDriver")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(ScanCode))]
    public interface IGarmeVanServiceKeyboardDriver
    {
        [RPC]
        KeyCombo[] SpecializedKeyBlockCombos { get; set; }

        /// <summary>
        /// Read-only, unlike the settable EmergencyKeyCombos below.
        /// </summary>
        [RPC]
        KeyCombo[] DefaultEmergencyKeyCombos { get; }

        [RPC]
        KeyCombo[] EmergencyKeyCombos { get; set; }

        [RPC]
        bool IsGarmeVanDriverActive { get; }

        [RPC]
        void EnableSpecializedBlocking();

        [RPC]
        void DisableSpecializedBlocking();

        [RPC]
        void EnableFullKeyboardBlock();

        [RPC]
        void DisableFullKeyboardBlock();

        /// <summary>
        /// Separate from the live block toggled by Enable/DisableFullKeyboardBlock; its state is
        /// read back through IsFullKeyboardBlockOnStartup.
        /// </summary>
        [RPC]
        void EnableFullKeyboardBlockOnStartup();

        [RPC]
        void DisableFullKeyboardBlockOnStartup();

        [RPC]
        bool IsFullKeyboardBlockOnStartup { get; }

        [RPC]
        void ReloadDriverSettingsFromRegistry();

        [RPC]
        void LoadDefaultDriverSettings();
    }
}

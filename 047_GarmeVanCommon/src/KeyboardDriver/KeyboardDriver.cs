/*
 * Exposes a keyboard driver's blocking and settings controls as parameterless methods, each
 * sending one fixed I/O control code through the inherited RunIOCTL to the device named by
 * DriverPath. The codes are built once as static fields and shared by every instance.
 */
#region

using GarmeVan.Common.Driver;

#endregion

namespace GarmeVan.Common.KeyboardDriver
{
	public class KeyboardDriver : Driver.Driver
	{
		/// <summary>
		/// The six codes share keyboard device type, buffered method and any-access rights,
		/// differing only in their function number.
		/// </summary>
		private static readonly IOCTL sEnableSpecializedBlocking = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2304, true);
		private static readonly IOCTL sDisableSpecializedBlocking = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2305, true);
		private static readonly IOCTL sDisableFullKeyboardBlocking = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2306, true);
		private static readonly IOCTL sReloadDriverSettingsFromRegistry = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2307, true);
		private static readonly IOCTL sLoadDefaultDriverSettings = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2309, true);
		private static readonly IOCTL sEnableFullKeyboardBlocking = new IOCTL(DeviceType.FILE_DEVICE_KEYBOARD, Method.METHOD_BUFFERED, FileAccess.FILE_ANY_ACCESS, 2311, true);

		/// <summary>
		/// Uses the Win32 device namespace prefix, naming a device object rather than a file.
		/// </summary>
		protected override string DriverPath => @"\\.\kbdhook";

		/// <summary>
		/// Full and specialized blocking each have separate enable and disable codes, so each mode
		/// must be switched off with its own matching call.
		/// </summary>
		public void EnableFullKeyboardBlock() { RunIOCTL(sEnableFullKeyboardBlocking); }

		public void DisableFullKeyboardBlock() { RunIOCTL(sDisableFullKeyboardBlocking); }

		public void EnableSpecializedBlocking() { RunIOCTL(sEnableSpecializedBlocking); }

		public void DisableSpecializedBlocking() { RunIOCTL(sDisableSpecializedBlocking); }

		/// <summary>
		/// Default settings and registry reload are separate codes, so callers choose whether
		/// stored registry values or built-in defaults apply.
		/// </summary>
		public void LoadDefaultDriverSettings() { RunIOCTL(sLoadDefaultDriverSettings); }

		public void ReloadDriverSettingsFromRegistry() { RunIOCTL(sReloadDriverSettingsFromRegistry); }
	}
}

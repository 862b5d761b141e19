/*
 * The user32 display-settings call the capture and the monitor report use: EnumDisplaySettings
 * with ENUM_CURRENT_SETTINGS on one display device, returning its DEVMODE (position, resolution,
 * frequency).
 */
using System.Runtime.InteropServices;

namespace ScreenShot
{
	public static class User32Api
	{
		private const int ENUM_CURRENT_SETTINGS = -1;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DEVMODE
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;
			public short dmSpecVersion;
			public short dmDriverVersion;
			public short dmSize;
			public short dmDriverExtra;
			public int dmFields;
			public int dmPositionX;
			public int dmPositionY;
			public int dmDisplayOrientation;
			public int dmDisplayFixedOutput;
			public short dmColor;
			public short dmDuplex;
			public short dmYResolution;
			public short dmTTOption;
			public short dmCollate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;
			public short dmLogPixels;
			public int dmBitsPerPel;
			public int dmPelsWidth;
			public int dmPelsHeight;
			public int dmDisplayFlags;
			public int dmDisplayFrequency;
			public int dmICMMethod;
			public int dmICMIntent;
			public int dmMediaType;
			public int dmDitherType;
			public int dmReserved1;
			public int dmReserved2;
			public int dmPanningWidth;
			public int dmPanningHeight;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "EnumDisplaySettings")]
		private static extern bool NativeEnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

		public static DEVMODE EnumDisplaySettings(string deviceName)
		{
			DEVMODE devMode = new DEVMODE();
			devMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
			NativeEnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref devMode);
			return devMode;
		}
	}
}

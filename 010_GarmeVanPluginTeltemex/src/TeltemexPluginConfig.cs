/*
 * Holds the plugin's port identification and communication settings: logging off, a 125 ms pause
 * after each write, a 1000 ms command timeout, the command queue on and value mapping off.
 */
using GarmeVan.Common;

namespace GarmeVan.Plugin.Teltemex
{
	public class TeltemexPluginConfig : IDeviceIdentificator
	{
		public string VendorId { get; set; }
		public string ProductId { get; set; }
		public byte? ComPort { get; set; }
		public bool LogCommunication = false;
		public int CommandDelayMs = 125;
		public int CommandTimeoutMs = 1000;
		public bool UseSerialCommandQueue = true;
		public bool AllowValueMapping = false;
	}
}

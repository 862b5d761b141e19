/*
 * Adapts a caller-supplied delegate into a serial port finder, so the device for each opened port
 * and its number is produced by that function instead of a subclass override.
 */
#region

using System;
using System.IO.Ports;
using System.Threading.Tasks;

#endregion

namespace GarmeVan.Common
{
	public class FunctionalSerialPortFinder<TDeviceResult> : SerialPortFinder<TDeviceResult> where TDeviceResult : class
	{
		private readonly Func<SerialPort, byte, Task<TDeviceResult>> mFunc;

		public FunctionalSerialPortFinder(Func<SerialPort, byte, Task<TDeviceResult>> func)
		{
			mFunc = func;
		}

		protected override Task<TDeviceResult> GenerateDeviceAsync(SerialPort serialPort, byte comPort) { return mFunc(serialPort, comPort); }
	}
}

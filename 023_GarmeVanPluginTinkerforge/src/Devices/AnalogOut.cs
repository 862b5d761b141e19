/*
 * Exposes an Analog Out bricklet as a device with no sensor stream. The RPC Voltage property reads
 * and writes the bricklet's output on each access, with no value cached here.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.AnalogOut")]
	public class AnalogOut : TinkerforgeDevice<global::Tinkerforge.BrickletAnalogOut>
	{
		public AnalogOut(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		[RPC]
		public int Voltage
		{
			get
			{
				return bricklet.GetVoltage();
			}

			set
			{
				bricklet.SetVoltage(value);
			}
		}

	}
}

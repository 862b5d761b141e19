/*
 * Exposes an Analog Out 3.0 bricklet over RPC with no sensor stream. Input voltage is read-only,
 * while output voltage is read and written straight through to the bricklet on every access.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.AnalogOutV3")]
	public class AnalogOutV3 : TinkerforgeDevice<global::Tinkerforge.BrickletAnalogOutV3>
	{
		public AnalogOutV3(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		[RPC]
		public int InputVoltage => bricklet.GetInputVoltage();

		[RPC]
		public int OutputVoltage
		{
			get
			{
				return bricklet.GetOutputVoltage();
			}

			set
			{
				bricklet.SetOutputVoltage(value);
			}
		}

	}
}

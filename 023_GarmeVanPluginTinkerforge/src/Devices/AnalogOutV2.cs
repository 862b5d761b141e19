/*
 * Exposes an Analog Out 2.0 bricklet over RPC without any callbacks. Both properties forward to
 * the bricklet on each access. Only the output voltage can be written; the input voltage is
 * read-only.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.AnalogOutV2")]
	public class AnalogOutV2 : TinkerforgeDevice<global::Tinkerforge.BrickletAnalogOutV2>
	{
		public AnalogOutV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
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

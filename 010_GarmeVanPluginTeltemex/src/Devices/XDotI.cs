/*
 * Drives a device that reports input state changes and accepts output-state, status-LED and
 * button-LED commands. During initialization it first subscribes to input state notifications,
 * turning each reported byte into an XDotISensorData and a raised event. It then sends any
 * configured status LED behaviour to the device. The RPC methods each issue one command through
 * the base class's ExecuteAsync without awaiting its result.
 */
using System.Collections.Generic;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;

namespace GarmeVan.Plugin.Teltemex.Devices
{
	public class XDotISensorData
	{
		
		/// <summary>
		/// True only when the reported state byte equals 1; any other value, 0 included, reads as
		/// false.
		/// </summary>
		public bool IsHigh;
	}

	
	public class XDotIConfiguration : TeltemexSensorConfiguration
	{
		
		public byte? StatusLedBehaviour { get; set; }
	}

	
	[TeltemexDevice("XDotI")]
	[TeltemexProductCode("XDWI\\d{2}")]
	public class XDotI : TeltemexSensor<XDotIConfiguration, XDotISensorData>
	{
		
		public XDotI(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		
		protected override void OnInitializeDevice(XDotIConfiguration config)
		{
			// The handler raises InputDeviceStateChanged with the raw byte and returns the data
			// object handed back to the base class; e.g. a byte of 2 raises the event with 2 but
			// gives IsHigh false.
			base.Listen<byte>(XDotICommands.InputDeviceStateChanged, delegate(byte state)
			{
				// Copying the delegate to a local first means a handler removed on another thread
				// between the null check and the call cannot cause a null invocation.
				TeltemexDataGeneratedEventHandler<byte> inputDeviceStateChanged = this.InputDeviceStateChanged;
				if (inputDeviceStateChanged != null)
				{
					inputDeviceStateChanged(state);
				}
				return new XDotISensorData
				{
					IsHigh = (state == 1)
				};
			});
			// Null leaves the device's own setting untouched; only configured values are sent.
			if (config.StatusLedBehaviour != null)
			{
				this.SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
			}
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler<byte> InputDeviceStateChanged;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetStatusLedBehaviour(byte behavior)
		{
			base.ExecuteAsync<byte>(XDotICommands.SetStatusLedBehaviour, new object[]
			{
				behavior
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetOutputDeviceState(byte state)
		{
			base.ExecuteAsync<byte>(XDotICommands.SetOutputDeviceState, new object[]
			{
				state
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void ControlButtonLed(byte mode, float brightnessStartValue, float brightnessEndValue, float duration)
		{
			// Modes 1 and 2 go to the dedicated on and off commands and ignore the brightness and
			// duration arguments; any other mode is sent with all four values as named parameters.
			if (mode == 1)
			{
				this.ButtonLedOn();
				return;
			}
			if (mode == 2)
			{
				this.ButtonLedOff();
				return;
			}
			base.ExecuteAsync<object>(XDotICommands.ControlButtonLed, new Dictionary<string, object>
			{
				{
					"mode",
					mode
				},
				{
					"brightnessStartValue",
					brightnessStartValue
				},
				{
					"brightnessEndValue",
					brightnessEndValue
				},
				{
					"duration",
					duration
				}
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void ButtonLedOff()
		{
			base.ExecuteAsync<object>(XDotICommands.ButtonLedOff);
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void ButtonLedOn()
		{
			base.ExecuteAsync<object>(XDotICommands.ButtonLedOn);
		}
	}
}

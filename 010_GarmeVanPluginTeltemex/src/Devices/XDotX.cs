/*
 * Drives a device that reports two flags, pickup and alarm, through four separate notifications,
 * one for each combination of the two. Initialization first registers a listener for each
 * notification. Each listener raises the matching parameterless event and returns an
 * XDotXSensorData with both flags set to fit that notification. It then sends any configured
 * status LED, LED brightness, functionality control and pickup sensitivity values to the device.
 * Each setter is also exposed over RPC and sends a single-byte command without awaiting its
 * result.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;

namespace GarmeVan.Plugin.Teltemex.Devices
{
	public class XDotXSensorData
	{
		
		public bool IsAlarm;

		
		public bool IsPickup;
	}

	
	public class XDotXConfiguration : TeltemexSensorConfiguration
	{
		
		public byte? StatusLedBehaviour { get; set; }

		
		public byte? LedBrightness { get; set; }

		
		public byte? PickupSensitivityLevel { get; set; }

		
		public byte? FunctionalityControl { get; set; }
	}

	
	[TeltemexDevice("XDotX")]
	[TeltemexProductCode("XD[WB]X.+")]
	public class XDotX : TeltemexSensor<XDotXConfiguration, XDotXSensorData>
	{
		
		public XDotX(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		
		protected override void OnInitializeDevice(XDotXConfiguration config)
		{
			// These notifications carry no payload, so the argument is discarded; the state is
			// given entirely by which command arrived.
			base.Listen<object>(XDotXCommands.NoPickupNoAlarm, delegate(object _)
			{
				TeltemexDataGeneratedEventHandler noPickupNoAlarm = this.NoPickupNoAlarm;
				if (noPickupNoAlarm != null)
				{
					noPickupNoAlarm();
				}
				return new XDotXSensorData
				{
					IsAlarm = false,
					IsPickup = false
				};
			});
			base.Listen<object>(XDotXCommands.PickupNoAlarm, delegate(object _)
			{
				TeltemexDataGeneratedEventHandler pickupNoAlarm = this.PickupNoAlarm;
				if (pickupNoAlarm != null)
				{
					pickupNoAlarm();
				}
				return new XDotXSensorData
				{
					IsAlarm = false,
					IsPickup = true
				};
			});
			base.Listen<object>(XDotXCommands.NoPickupAlarm, delegate(object _)
			{
				TeltemexDataGeneratedEventHandler noPickupAlarm = this.NoPickupAlarm;
				if (noPickupAlarm != null)
				{
					noPickupAlarm();
				}
				return new XDotXSensorData
				{
					IsAlarm = true,
					IsPickup = false
				};
			});
			base.Listen<object>(XDotXCommands.PickupAlarm, delegate(object _)
			{
				TeltemexDataGeneratedEventHandler pickupAlarm = this.PickupAlarm;
				if (pickupAlarm != null)
				{
					pickupAlarm();
				}
				return new XDotXSensorData
				{
					IsAlarm = true,
					IsPickup = true
				};
			});
			// Settings are sent in this order: status LED, brightness, functionality control, then
			// pickup sensitivity. Null entries are skipped and leave the device's value untouched.
			if (config.StatusLedBehaviour != null)
			{
				this.SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
			}
			if (config.LedBrightness != null)
			{
				this.SetLedBrightness(config.LedBrightness.Value);
			}
			if (config.FunctionalityControl != null)
			{
				this.SetFunctionalityControl(config.FunctionalityControl.Value);
			}
			if (config.PickupSensitivityLevel != null)
			{
				this.SetPickupSensitivityLevel(config.PickupSensitivityLevel.Value);
			}
		}

		
		/// <summary>
		/// Each of the four events is raised only by its own notification's listener, so exactly
		/// one fires per notification received.
		/// </summary>
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler NoPickupNoAlarm;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler PickupNoAlarm;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler NoPickupAlarm;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler PickupAlarm;

		
		/// <summary>
		/// The byte is passed through unchanged as the single positional parameter of the command.
		/// </summary>
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetStatusLedBehaviour(byte behavior)
		{
			base.ExecuteAsync<byte>(XDotXCommands.SetStatusLedBehaviour, new object[]
			{
				behavior
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetLedBrightness(byte brightness)
		{
			base.ExecuteAsync<byte>(XDotXCommands.SetLedBrightness, new object[]
			{
				brightness
			});
		}

		
		/// <summary>
		/// Called from initialization only when FunctionalityControl is configured, and before the
		/// pickup sensitivity level is sent.
		/// </summary>
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetFunctionalityControl(byte functionalityControl)
		{
			base.ExecuteAsync<byte>(XDotXCommands.SetFunctionalityControl, new object[]
			{
				functionalityControl
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetPickupSensitivityLevel(byte level)
		{
			base.ExecuteAsync<byte>(XDotXCommands.SetPickupSensitivityLevel, new object[]
			{
				level
			});
		}
	}
}

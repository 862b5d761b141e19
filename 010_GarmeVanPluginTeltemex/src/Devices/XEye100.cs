/*
 * Drives a presence sensor whose single PresenceDetected notification means either a raw reading
 * or a zone number, depending on the output mode last set through SetOutputMode. Initialization
 * applies the configured status LED, output mode and sample interval before registering the
 * listener. As a result the raw-mode flag already matches the configured mode when translation
 * starts. The listener turns each byte into an XEye100SensorData with only one of its Raw or
 * PersonInZone parts filled, and raises the matching event.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;

namespace GarmeVan.Plugin.Teltemex.Devices
{
	public class XEye100RawSensorData
	{
		
		public ushort Value;
	}

	
	public class XEye100PersonInZoneSensorData
	{
		
		public bool PersonDetected;

		
		/// <summary>
		/// Null when no person is detected; otherwise the zone number the device reported.
		/// </summary>
		public byte? Zone;
	}

	
	public class XEye100SensorData
	{
		
		/// <summary>
		/// The factory methods below fill only one of PersonInZone and Raw; the other stays null.
		/// </summary>
		public XEye100PersonInZoneSensorData PersonInZone;

		
		public XEye100RawSensorData Raw;

		
		/// <summary>
		/// A null zone gives PersonDetected false; e.g. zone 3 gives PersonDetected true and Zone
		/// 3.
		/// </summary>
		public static XEye100SensorData FromPersonInZone(byte? zone)
		{
			return new XEye100SensorData
			{
				PersonInZone = new XEye100PersonInZoneSensorData
				{
					PersonDetected = (zone != null),
					Zone = zone
				}
			};
		}

		
		/// <summary>
		/// Widens the byte to ushort without changing its value; e.g. 200 stays 200.
		/// </summary>
		public static XEye100SensorData FromRaw(byte raw)
		{
			return new XEye100SensorData
			{
				Raw = new XEye100RawSensorData
				{
					Value = (ushort)raw
				}
			};
		}
	}

	
	public class XEye100Configuration : TeltemexSensorConfiguration
	{
		
		public byte? StatusLedBehaviour { get; set; }

		
		public byte? OutputMode { get; set; }

		
		public byte? SampleInterval { get; set; }
	}

	
	[TeltemexDevice("XEye100")]
	[TeltemexProductCode("XY1.+")]
	public class XEye100 : TeltemexSensor<XEye100Configuration, XEye100SensorData>
	{
		
		public XEye100(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		
		protected override void OnInitializeDevice(XEye100Configuration config)
		{
			if (config.StatusLedBehaviour != null)
			{
				this.SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
			}
			if (config.OutputMode != null)
			{
				this.SetOutputMode(config.OutputMode.Value);
			}
			if (config.SampleInterval != null)
			{
				this.SetSampleInterval(config.SampleInterval.Value);
			}
			base.Listen<byte>(XEye100Commands.PresenceDetected, delegate(byte data)
			{
				// In raw mode the byte is passed on as a reading. Otherwise 0 means no one is
				// present and any other value is the zone; e.g. 2 raises PersonInZoneDetected with
				// 2.
				if (this.isInRawMode)
				{
					TeltemexDataGeneratedEventHandler<byte> rawSensorData = this.RawSensorData;
					if (rawSensorData != null)
					{
						rawSensorData(data);
					}
					return XEye100SensorData.FromRaw(data);
				}
				if (data == 0)
				{
					TeltemexDataGeneratedEventHandler noPersonInZone = this.NoPersonInZone;
					if (noPersonInZone != null)
					{
						noPersonInZone();
					}
					return XEye100SensorData.FromPersonInZone(null);
				}
				TeltemexDataGeneratedEventHandler<byte> personInZoneDetected = this.PersonInZoneDetected;
				if (personInZoneDetected != null)
				{
					personInZoneDetected(data);
				}
				return XEye100SensorData.FromPersonInZone(new byte?(data));
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetStatusLedBehaviour(byte behavior)
		{
			base.ExecuteAsync<byte>(XEye100Commands.SetStatusLedBehaviour, new object[]
			{
				behavior
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetOutputMode(byte mode)
		{
			// Unlike the other setters this uses the synchronous Execute and updates isInRawMode
			// only after it returns, so if Execute throws the flag keeps its previous value. Mode
			// 1 means raw; every other value means zone reporting.
			base.Execute<byte>(XEye100Commands.SetOutputMode, new object[]
			{
				mode
			});
			this.isInRawMode = (mode == 1);
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetSampleInterval(byte interval)
		{
			base.ExecuteAsync<byte>(XEye100Commands.SetSampleInterval, new object[]
			{
				interval
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public void SetDistanceZoneValues(byte zone, byte lower, byte upper)
		{
			// The lower bound is written before the upper one, each as a separate synchronous
			// command built for the given zone.
			base.Execute<byte>(XEye100Commands.MakeSetDistanceZoneLowerValue(zone), new object[]
			{
				lower
			});
			base.Execute<byte>(XEye100Commands.MakeSetDistanceZoneUpperValue(zone), new object[]
			{
				upper
			});
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler<byte> PersonInZoneDetected;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler NoPersonInZone;

		
		[RPC(null, CacheType.Disabled, false, false)]
		public event TeltemexDataGeneratedEventHandler<byte> RawSensorData;

		
		/// <summary>
		/// Set only by SetOutputMode and read by the PresenceDetected listener; it starts false, so
		/// bytes are read as zones until mode 1 is set.
		/// </summary>
		private bool isInRawMode;
	}
}

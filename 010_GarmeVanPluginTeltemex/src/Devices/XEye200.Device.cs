using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using Attr = JsonRPC.RPCAttribute;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    public class XEye200PersonInRangeSensorData
    {
        /// <summary>
        /// Boolean to indicate if a person is in range.
        /// </summary>
        public bool PersonDetected;

        /// <summary>
        /// Measured distance in cm.
        /// </summary>
        public byte? Range;
    }

    public class XEye200SensorData
    {
        /// <summary>
        /// Air button detection.
        /// </summary>
        public bool? AirButtonActivated;
        /// <summary>
        /// Line/Zone based proximity detection.
        /// </summary>
        public XEye200PersonInZoneSensorData PersonInZone;
        /// <summary>
        /// Range based proximity detection.
        /// </summary>
        public XEye200PersonInRangeSensorData PersonInRange;
        /// <summary>
        /// Raw sensor data for measuring device.
        /// </summary>
        public XEye200RawSensorData Raw;


        public static XEye200SensorData FromAirButtonDetected() => new XEye200SensorData
        {
            AirButtonActivated = true,
        };

        public static XEye200SensorData FromPersonInZone(byte? zone) => new XEye200SensorData
        {
            PersonInZone = new XEye200PersonInZoneSensorData
            {
                PersonDetected = zone.HasValue,
                Zone = zone,
            },
        };

        public static XEye200SensorData FromPersonInRange(byte? range) => new XEye200SensorData
        {
            PersonInRange = new XEye200PersonInRangeSensorData
            {
                PersonDetected = range.HasValue,
                Range = range,
            },
        };

        public static XEye200SensorData FromRaw(XEye200RawSensorData raw) => new XEye200SensorData
        {
            Raw = raw,
        };
    }

    public class XEye200Configuration : TeltemexSensorConfiguration
    {
        #region Configuration flags

        /// <summary>
        /// Controls how the status LED reflects the sensed
        /// condition of the module. The options are shown
        /// in Sensor and Hardware Controls
        /// </summary>
        public byte? StatusLedBehaviour { get; set; }

        /// <summary>
        /// Sets the output mode of the sensor module. Both
        /// modes operate simultaneously so that the module
        /// can be switched to RotaSwitch mode from Proximity
        /// mode if required.
        /// </summary>
        public byte? OutputMode { get; set; }

        /// <summary>
        /// Range where the proximity signals are active.
        /// </summary>
        public ushort? RangeOfInterest { get; set; }

        /// <summary>
        /// Filters sample-to-sample measurement variation.  The sensor
        /// collects 9 samples to calculate one measurement. Then it can average
        /// those 9 samples with the corresponding 9 samples collected for a number
        /// of previous measurements.
        /// </summary>
        public ushort? SampleAveraging { get; set; }

        /// <summary>
        /// Controls rounding in flickering between the limits of a measurement
        /// band, resulting in smoother switching.
        /// </summary>
        public ushort? HysteresisThreshold { get; set; }

        /// <summary>
        /// Limits number of measurements per second, to decrease power consumption in cases
        /// where high speed is not required.
        /// </summary>
        public byte? SensorMeasurementDuration { get; set; }

        /// <summary>
        /// Turns the air button function on or off.
        /// False disables the use of the required air button detection
        /// range and enables the use of the full range of the sensor.
        /// true enables an air button.
        /// </summary>
        public bool? AirButtonZoneEnabled { get; set; }

        /// <summary>
        /// Specifies the air button detection distance when
        /// the air button is enabled and is not used when the
        /// air button is disabled.
        /// </summary>
        public byte? AirButtonZoneRange { get; set; }

        /// <summary>
        /// Allows active sensing zones of the sensor
        /// module to be quickly set to 1, 2, or 3. The three sensing
        /// zone setting options each relate to a square
        /// grid structure.
        /// </summary>
        public byte? FovQuickAdjust { get; set; }

        /// <summary>
        /// Reads/Sets the columns measured by the column measuring
        /// mode of the sensor module.
        /// </summary>
        public byte? NumberOfActiveColumns { get; set; }

        /// <summary>
        /// Reads/Sets the rows measured by the row measuring
        /// subroutine of the sensor module.
        /// </summary>
        public byte? NumberOfActiveRows { get; set; }

        /// <summary>
        /// Reads/Sets the x-location of the centre anchor.
        /// This parameter is used to determine the location of
        /// the active field of view of the sensor module.
        /// </summary>
        public byte? XLocationCentreAnchor { get; set; }

        /// <summary>
        /// Reads/Sets the y-location of the centre anchor.
        /// This parameter is used to determine the location of
        /// the active field of view of the sensor module.
        /// </summary>
        public byte? YLocationCentreAnchor { get; set; }

        /// <summary>
        /// Allows setting the minimum signal noise ratio
        /// under which diagnostic 0x81 will give an error.
        /// </summary>
        public byte? MinimumSignalNoiseRatio { get; set; }

        /// <summary>
        /// Allows setting the threshold for the minimum target
        /// signal level required to give a measurement result
        /// on measurements below 0cm.
        /// </summary>
        public byte? MinimumSignalLevelFor0CentimeterDistance { get; set; }

        /// <summary>
        /// Allows setting the threshold for the minimum target
        /// signal level required to give a measurement result
        /// on measurements above 150cm.
        /// </summary>
        public byte? MinimumSignalLevelAbove150CentimeterDistance { get; set; }

        /// <summary>
        /// Allows for error filtering, so errors of the sensor
        /// are reflected as out-of-range.
        /// </summary>
        public byte? ErrorStatusFiltering { get; set; }

        /// <summary>
        /// Allows setting the output format while a diagnostic
        /// error 8 occurs.
        /// </summary>
        public byte? ErrorOutputFormat { get; set; }

        /// <summary>
        /// Allows setting a distance that will result in diagnostic error 8
        /// when a lower range is measured.
        /// </summary>
        public byte? MaximumErrorDistanceForError8 { get; set; }

        /// <summary>
        /// Allows setting signal level threshold so that when the signal level
        /// is below this value, diagnostic error 8 will occur.
        /// </summary>
        public byte? MaximumSignalLevelForError8 { get; set; }

        #endregion
    }

    [TeltemexDevice(nameof(XEye200))]
    [TeltemexProductCode("XY2.+")]
    public class XEye200 : TeltemexSensor<XEye200Configuration, XEye200SensorData>
    {
        public XEye200(Modules.Contracts.Devices.DeviceRegistrationData deviceRegistrationData, DryIoc.IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnInitializeDevice(XEye200Configuration config)
        {
            Listen<object>(XEye200Commands.AirButtonDetected, _ =>
            {
                AirButtonDetected?.Invoke();
                return XEye200SensorData.FromAirButtonDetected();
            });

            Listen<object>(XEye200Commands.NoPersonInZone, _ =>
            {
                NoPersonInZone?.Invoke();
                return XEye200SensorData.FromPersonInZone(null);
            });

            Listen<object>(XEye200Commands.NoPersonInRange, _ =>
            {
                NoPersonInRange?.Invoke();
                return XEye200SensorData.FromPersonInRange(null);
            });

            Listen<byte>(XEye200Commands.PersonInZoneDetected, (byte data) =>
            {
                PersonInZoneDetected?.Invoke(data);
                return XEye200SensorData.FromPersonInZone(data);
            });

            Listen<byte>(XEye200Commands.PersonInRangeDetected, (byte data) =>
            {
                PersonInRangeDetected?.Invoke(data);
                return XEye200SensorData.FromPersonInRange(data);
            });

            Listen<XEye200RawSensorData>(XEye200Commands.RawSensorData, (XEye200RawSensorData data) =>
            {
                RawSensorData?.Invoke(data);
                return XEye200SensorData.FromRaw(data);
            });


            if (config.StatusLedBehaviour != null)
            {
                SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
            }

            if (config.OutputMode != null)
            {
                SetOutputMode(config.OutputMode.Value);
            }

            if (config.RangeOfInterest != null)
            {
                SetRangeOfInterest(config.RangeOfInterest.Value);
            }

            if (config.SampleAveraging != null)
            {
                SetSampleAveraging(config.SampleAveraging.Value);
            }

            if (config.HysteresisThreshold != null)
            {
                SetHysteresisThreshold(config.HysteresisThreshold.Value);
            }

            if (config.SensorMeasurementDuration != null)
            {
                SetSensorMeasurementDuration(config.SensorMeasurementDuration.Value);
            }

            if (config.AirButtonZoneEnabled != null)
            {
                SetAirButtonZoneEnabled(config.AirButtonZoneEnabled.Value);
            }

            if (config.AirButtonZoneRange != null)
            {
                SetAirButtonZoneRange(config.AirButtonZoneRange.Value);
            }

            if (config.FovQuickAdjust != null)
            {
                FovQuickAdjust(config.FovQuickAdjust.Value);
            }

            if (config.NumberOfActiveColumns != null)
            {
                SetNumberOfActiveColumns(config.NumberOfActiveColumns.Value);
            }

            if (config.NumberOfActiveRows != null)
            {
                SetNumberOfActiveRows(config.NumberOfActiveRows.Value);
            }

            if (config.XLocationCentreAnchor != null)
            {
                SetXLocationCentreAnchor(config.XLocationCentreAnchor.Value);
            }

            if (config.YLocationCentreAnchor != null)
            {
                SetYLocationCentreAnchor(config.YLocationCentreAnchor.Value);
            }

            if (config.MinimumSignalNoiseRatio != null)
            {
                SetMinimumSignalNoiseRatio(config.MinimumSignalNoiseRatio.Value);
            }

            if (config.MinimumSignalLevelFor0CentimeterDistance != null)
            {
                SetMinimumSignalLevelFor0CentimeterDistance(config.MinimumSignalLevelFor0CentimeterDistance.Value);
            }

            if (config.MinimumSignalLevelAbove150CentimeterDistance != null)
            {
                SetMinimumSignalLevelAbove150CentimeterDistance(config.MinimumSignalLevelAbove150CentimeterDistance.Value);
            }

            if (config.ErrorStatusFiltering != null)
            {
                SetErrorStatusFiltering(config.ErrorStatusFiltering.Value);
            }

            if (config.ErrorOutputFormat != null)
            {
                SetErrorOutputFormat(config.ErrorOutputFormat.Value);
            }

            if (config.MaximumErrorDistanceForError8 != null)
            {
                SetMaximumErrorDistanceForError8(config.MaximumErrorDistanceForError8.Value);
            }

            if (config.MaximumSignalLevelForError8 != null)
            {
                SetMaximumSignalLevelForError8(config.MaximumSignalLevelForError8.Value);
            }
        }

        #region Events (with async RPC support)
        [Attr]
        public event TeltemexDataGeneratedEventHandler AirButtonDetected;

        [Attr]
        public event TeltemexDataGeneratedEventHandler NoPersonInZone;

        [Attr]
        public event TeltemexDataGeneratedEventHandler<byte> PersonInZoneDetected;

        [Attr]
        public event TeltemexDataGeneratedEventHandler NoPersonInRange;

        [Attr]
        public event TeltemexDataGeneratedEventHandler<byte> PersonInRangeDetected;

        [Attr]
        public event TeltemexDataGeneratedEventHandler<XEye200RawSensorData> RawSensorData;
        #endregion

        #region JsonRPC Methods 

        [Attr]
        public void RequestCurrentZone() => ExecuteAsync<object>(XEye200Commands.RequestCurrentZone);

        [Attr]
        public void RequestCurrentDistance() => ExecuteAsync<object>(XEye200Commands.RequestCurrentDistance);

        [Attr]
        public void RequestRawSensorData() => ExecuteAsync<object>(XEye200Commands.RequestRawSensorData);

        [Attr]
        public void SetStatusLedBehaviour(byte behavior) => ExecuteAsync(XEye200Commands.SetStatusLedBehaviour, behavior);

        [Attr]
        public void SetOutputMode(byte mode) => ExecuteAsync(XEye200Commands.SetOutputMode, mode);

        [Attr]
        public void SetRangeOfInterest(ushort rangeInTenCentimeters) => ExecuteAsync(XEye200Commands.SetRangeOfInterest, rangeInTenCentimeters);

        [Attr]
        public void SetSampleAveraging(ushort samples) => ExecuteAsync(XEye200Commands.SetSampleAveraging, samples);

        [Attr]
        public void SetHysteresisThreshold(ushort hysteresisThresholdInMillimeters) => ExecuteAsync(XEye200Commands.SetHysteresisThreshold, hysteresisThresholdInMillimeters);

        [Attr]
        public void SetSensorMeasurementDuration(byte sensorMeasurementDuration) => ExecuteAsync(XEye200Commands.SetSensorMeasurementDuration, sensorMeasurementDuration);

        [Attr]
        public void SetAirButtonZoneEnabled(bool enabled) => ExecuteAsync(XEye200Commands.SetAirButtonZoneEnabled, enabled ? 2 : 1);

        [Attr]
        public void SetAirButtonZoneRange(byte rangeInCentimeter) => ExecuteAsync(XEye200Commands.SetAirButtonZoneRange, rangeInCentimeter);

        [Attr]
        public void FovQuickAdjust(byte gridSize) => ExecuteAsync(XEye200Commands.FovQuickAdjust, gridSize);

        [Attr]
        public void SetNumberOfActiveColumns(byte columns) => ExecuteAsync(XEye200Commands.SetNumberOfActiveColumns, columns);

        [Attr]
        public void SetNumberOfActiveRows(byte rows) => ExecuteAsync(XEye200Commands.SetNumberOfActiveRows, rows);

        [Attr]
        public void SetXLocationCentreAnchor(byte location) => ExecuteAsync(XEye200Commands.SetXLocationCentreAnchor, location);

        [Attr]
        public void SetYLocationCentreAnchor(byte location) => ExecuteAsync(XEye200Commands.SetYLocationCentreAnchor, location);

        [Attr]
        public void SetMinimumSignalNoiseRatio(byte minimumRatio) => ExecuteAsync(XEye200Commands.SetMinimumSignalNoiseRatio, minimumRatio);

        [Attr]
        public void SetMinimumSignalLevelFor0CentimeterDistance(byte signalLevel) => ExecuteAsync(XEye200Commands.SetMinimumSignalLevelFor0CentimeterDistance, signalLevel);

        [Attr]
        public void SetMinimumSignalLevelAbove150CentimeterDistance(byte signalLevel) => ExecuteAsync(XEye200Commands.SetMinimumSignalLevelAbove150CentimeterDistance, signalLevel);

        [Attr]
        public void SetErrorStatusFiltering(byte errorStatusFilteringOption) => ExecuteAsync(XEye200Commands.SetErrorStatusFiltering, errorStatusFilteringOption);

        [Attr]
        public void SetErrorOutputFormat(byte errorOutputFormat) => ExecuteAsync(XEye200Commands.SetErrorOutputFormat, errorOutputFormat);

        [Attr]
        public void SetMaximumErrorDistanceForError8(byte distanceInCentimeter) => ExecuteAsync(XEye200Commands.SetMaximumErrorDistanceForError8, distanceInCentimeter);

        [Attr]
        public void SetMaximumSignalLevelForError8(byte maxSignalLevel) => ExecuteAsync(XEye200Commands.SetMaximumSignalLevelForError8, maxSignalLevel);
        #endregion
    }
}

/*
 * Exposes an outdoor weather bricklet that receives readings from wireless stations and sensors,
 * each identified by a byte. On start both callbacks are attached and then enabled; on stop they
 * are detached and disabled. Each callback wraps its values in an immutable data object, raises
 * its own event, and pushes an OutdoorWeatherSensorData with only the matching field set. The
 * identifier properties and the two lookup methods query the bricklet directly.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Immutable sensor reading: values are set once in the constructor and exposed only through
    /// getters. The constructor order is identifier, temperature, humidity.
    /// </summary>
    public class WeatherSensorData
    {
        private byte humidity;
        private byte identifier;
        private short temperature;

        public byte Humidity => humidity;
        public byte Identifier => identifier;
        public short Temperature => temperature;

        public WeatherSensorData(byte identifier, short temperature, byte humidity)
        {
            this.identifier = identifier;
            this.temperature = temperature;
            this.humidity = humidity;
        }
    }

    /// <summary>
    /// Immutable station reading in the same style. The constructor order must match the order in
    /// which callers pass the callback and query values, because several parameters share a type.
    /// </summary>
    public class WeatherStationData
    {
        private bool batteryLow;
        private long gustSpeed;
        private byte humidity;
        private byte identifier;
        private long rain;
        private short temperature;
        private byte windDirection;
        private long windSpeed;

        public bool BatteryLow => batteryLow;
        public long GustSpeed => gustSpeed;
        public byte Humidity => humidity;
        public byte Identifier => identifier;
        public long Rain => rain;
        public short Temperature => temperature;
        public byte WindDirection => windDirection;
        public long WindSpeed => windSpeed;

        public WeatherStationData(byte identifier, short temperature, byte humidity, long windSpeed, long gustSpeed, long rain, byte windDirection, bool batteryLow)
        {
            this.identifier = identifier;
            this.temperature = temperature;
            this.humidity = humidity;
            this.windSpeed = windSpeed;
            this.gustSpeed = gustSpeed;
            this.rain = rain;
            this.windDirection = windDirection;
            this.batteryLow = batteryLow;
        }
    }

    /// <summary>
    /// Only one of the two fields is set per push. The other stays null, so consumers must check
    /// which one is present.
    /// </summary>
    public class OutdoorWeatherSensorData
    {
        public WeatherSensorData? SensorData;

        public WeatherStationData? StationData;
    }

    [Device("Tinkerforge.OutdoorWeather")]
    public class OutdoorWeather : TinkerforgeSensor<OutdoorWeatherSensorData, BrickletOutdoorWeather>
    {
        public OutdoorWeather(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.SensorDataCallback += Bricklet_SensorDataCallback;
            bricklet.StationDataCallback += Bricklet_StationDataCallback;
            // Callbacks are enabled only after the handlers are attached, so the handlers are in
            // place when data starts arriving.
            bricklet.SetSensorCallbackConfiguration(true);
            bricklet.SetStationCallbackConfiguration(true);
        }
        

        protected override void OnStop()
        {
            bricklet.SensorDataCallback -= Bricklet_SensorDataCallback;
            bricklet.StationDataCallback -= Bricklet_StationDataCallback;
            // Callbacks are disabled after the handlers are removed, and before the base stop
            // step.
            bricklet.SetSensorCallbackConfiguration(false);
            bricklet.SetStationCallbackConfiguration(false);
            base.OnStop();
        }
        
        #region Properties
        [RPC]
        public byte[] StationIdentifiers
        {
            get => bricklet.GetStationIdentifiers();
        }

        [RPC]
        public byte[] SensorIdentifiers
        {
            get => bricklet.GetSensorIdentifiers();
        }

        [RPC]
        public WeatherSensorData SensorData(byte identifier)
        {
            // The bricklet also returns lastChange, which is discarded. The result carries no age
            // of the reading.
            bricklet.GetSensorData(identifier, out var temperature, out var humidity, out var lastChange);
            return new WeatherSensorData(identifier, temperature, humidity);
        }

        [RPC]
        public WeatherStationData StationData(byte identifier)
        {
            // lastChange is discarded here too. The out values are passed to the constructor in
            // its parameter order.
            bricklet.GetStationData(identifier, out var temperature, out var humidity, out var windSpeed, out var gustSpeed, out var rain, out var windDirection, out var batteryLow, out var lastChange);
            return new WeatherStationData(identifier, temperature, humidity, windSpeed, gustSpeed, rain, windDirection, batteryLow);
        }

        #endregion

        #region Events
        /// <summary>
        /// This callback is triggered if new station data is received.
        /// </summary>
        [RPC]
        public event StationDataEventHandler? StationDataReceived;

        /// <summary>
        /// This callback is triggered if new sensor data is received.
        /// </summary>
        [RPC]
        public event SensorDataEventHandler? SensorDataReceived;

        private void Bricklet_StationDataCallback(BrickletOutdoorWeather sender, byte identifier, short temperature, byte humidity, long windSpeed, long gustSpeed, long rain, byte windDirection, bool batteryLow)
        {
            var data = new WeatherStationData(identifier, temperature, humidity, windSpeed, gustSpeed, rain, windDirection, batteryLow);
            StationDataReceived?.Invoke(data);
            // SensorData is left null, so a station push never carries sensor values.
            FireDataGenerated(new OutdoorWeatherSensorData { StationData = data});            
        }

        private void Bricklet_SensorDataCallback(BrickletOutdoorWeather sender, byte identifier, short temperature, byte humidity)
        {
            var data = new WeatherSensorData(identifier, temperature, humidity);
            SensorDataReceived?.Invoke(data);
            // StationData is left null, and the identifier in the data shows which sensor sent the
            // reading.
            FireDataGenerated(new OutdoorWeatherSensorData { SensorData = data });
        }

        #endregion
    }
}

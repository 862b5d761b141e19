using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;
using AirQualityBricklet = Tinkerforge.BrickletAirQuality;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class IAQIndex
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IAQIndex" /> class.
        /// </summary>
        /// <param name="iaqIndex">The iaq index.</param>
        /// <param name="iaqIndexAccuracy">The iaq index accuracy.</param>
        public IAQIndex(int iaqIndex, byte iaqIndexAccuracy)
        {
            Index = iaqIndex;
            Accuracy = iaqIndexAccuracy;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IAQIndex" /> class.
        /// </summary>
        public IAQIndex()
        {
            // Deserializer
        }

        /// <summary>
        /// Gets the IAQ index accuracy as a number between 0 and 3 where 0 means "Accuracy Unreliable" 1 means "Accuracy Low",
        /// 2 means "Accuracy Medium" and 3 means "Accuracy High". For more information on the accuracy see
        /// <see href="https://tinkerforge.com/de/doc/Software/Bricklets/AirQuality_Bricklet_CSharp.html#BrickletAirQuality.Callback.IAQIndex.default">IAQIndexCallback</see>.
        /// </summary>
        public byte Accuracy;

        /// <summary>
        /// Gets the IAQ index from 0 to 500. The smaller the IAQ index, the better the air quality.
        /// </summary>
        public int Index;
    }

    public class AirQualitySensorData
    {
        public int? AirPressure;

        public int? Humidity;

        public IAQIndex IAQIndex;

        public int? Temperature;
    }

    [Device("Tinkerforge.AirQuality")]
    public class AirQuality : TinkerforgeSensor<AirQualitySensorData, AirQualityBricklet>
    {
        public AirQuality(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AirPressureCallback += this.Bricklet_AirPressureCallback;
            bricklet.HumidityCallback += this.Bricklet_HumidityCallback;
            bricklet.IAQIndexCallback +=this.Bricklet_IAQIndexCallback;
            bricklet.TemperatureCallback += this.Bricklet_TemperatureCallback;
            bricklet.SetAirPressureCallbackConfiguration(100, true, 'x', 0, 0);
            bricklet.SetHumidityCallbackConfiguration(100, true, 'x', 0, 0);
            bricklet.SetIAQIndexCallbackConfiguration(100, true);
            bricklet.SetTemperatureCallbackConfiguration(100, true, 'x', 0, 0);
        }

        protected override void OnStop()
        {
            bricklet.SetAirPressureCallbackConfiguration(0, true, 'x', 0, 0);
            bricklet.SetHumidityCallbackConfiguration(0, true, 'x', 0, 0);
            bricklet.SetIAQIndexCallbackConfiguration(0, true);
            bricklet.SetTemperatureCallbackConfiguration(0, true, 'x', 0, 0);
            bricklet.AirPressureCallback -= this.Bricklet_AirPressureCallback;
            bricklet.HumidityCallback -= this.Bricklet_HumidityCallback;
            bricklet.IAQIndexCallback -= this.Bricklet_IAQIndexCallback;
            bricklet.TemperatureCallback -= this.Bricklet_TemperatureCallback;
            base.OnStop();
        }

        [RPC]
        public event TemperatureChangedEventHandler TemperatureChanged;

        [RPC]
        public event IAQIndexChangedEventHandler IAQIndexChanged;

        [RPC]
        public event HumidityChangedEventHandler HumidityChanged;

        [RPC]
        public event AirPressureChangedEventHandler AirPressureChanged;

        /// <summary>
        /// Gets the temperature in 1/100°C.
        /// <para>The temperature callback is only triggered if the temperature changed since the
        /// last callback!</para>
        /// </summary>
        [RPC]
        public int Temperature => bricklet.GetTemperature();

        /// <summary>
		/// Gets the humidity in 1/100%RH.
        ///<para>The humidity callback is only triggered if the humidity changed since the last
        ///callback!</para>
        ///</summary>
        [RPC]
        public int Humidity => bricklet.GetHumidity();

        /// <summary>
        /// Gets the air pressure in Pa.
        /// <para>The air pressure callback is only triggered if the air pressure changed since the
        /// last callback!</para>
        /// </summary>
        [RPC]
        public int AirPressure => bricklet.GetAirPressure();

        /// <summary>
        /// Gets the IAQ index, accuracy of the IAQ index.
        /// From 0 to 500. The smaller the IAQ index, the better the air quality.
        /// The accuracy of the IAQ index is given as a number between 0 and 3, where the numbers
        /// mean "Accuracy Unreliable", "Accuracy Low", "Accuracy Medium" and "Accuracy High".
        /// </summary>
        [RPC]
        public IAQIndex IAQIndex
        {
            get
            {
                bricklet.GetIAQIndex(out var iaqIndex, out var iaqIndexAccuracy);
                return new IAQIndex(iaqIndex, iaqIndexAccuracy);
            }
        }

        private void Bricklet_TemperatureCallback(AirQualityBricklet sender, int temperature)
        {
            this.TemperatureChanged?.Invoke(temperature);
            this.FireDataGenerated(new AirQualitySensorData { Temperature = temperature });
        }

        private void Bricklet_IAQIndexCallback(AirQualityBricklet sender, int iaqIndex, byte iaqIndexAccuracy)
        {
            var iaq_index = new IAQIndex(iaqIndex, iaqIndexAccuracy);
            this.IAQIndexChanged?.Invoke(iaq_index);
            this.FireDataGenerated(new AirQualitySensorData { IAQIndex = iaq_index });
        }

        private void Bricklet_HumidityCallback(AirQualityBricklet sender, int humidity)
        {
            this.HumidityChanged?.Invoke(humidity);
            this.FireDataGenerated(new AirQualitySensorData { Humidity = humidity });
        }

        private void Bricklet_AirPressureCallback(AirQualityBricklet sender, int airPressure)
        {
            this.AirPressureChanged?.Invoke(airPressure);
            this.FireDataGenerated(new AirQualitySensorData { AirPressure = airPressure });
        }
    }
}

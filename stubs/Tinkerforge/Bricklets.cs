// Stand-in for the Tinkerforge C# bindings (not served by NuGet): the bricklets whose members the plug-in
// calls, written from those calls. Each getter asks the daemon (stand-in brickd) for the bricklet's value under
// the member's name, each setter or action stores its arguments there, and each callback the daemon sends is
// raised as the event of that name. DEVICE_IDENTIFIER values are this stand-in's own numbering.
namespace Tinkerforge
{
    public class BrickletAccelerometer : Device
    {
        public static int DEVICE_IDENTIFIER = 1;
        public delegate void AccelerationEventHandler(BrickletAccelerometer sender, short x, short y, short z);
        public event AccelerationEventHandler Acceleration;

        public void GetAcceleration(out short x, out short y, out short z)
        {
            var v = Get("Acceleration");
            x = V<short>(v, 0);
            y = V<short>(v, 1);
            z = V<short>(v, 2);
        }

        public void SetAccelerationCallbackPeriod(long period) => Set("AccelerationCallbackPeriod", period);

        public BrickletAccelerometer(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Acceleration", v => Acceleration?.Invoke(this, V<short>(v, 0), V<short>(v, 1), V<short>(v, 2)));
        }
    }

    public class BrickletAirQuality : Device
    {
        public static int DEVICE_IDENTIFIER = 2;
        public delegate void TemperatureEventHandler(BrickletAirQuality sender, int temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public delegate void HumidityEventHandler(BrickletAirQuality sender, int humidity);
        public event HumidityEventHandler HumidityCallback;

        public delegate void AirPressureEventHandler(BrickletAirQuality sender, int airPressure);
        public event AirPressureEventHandler AirPressureCallback;

        public delegate void IAQIndexEventHandler(BrickletAirQuality sender, int iaqIndex, byte iaqIndexAccuracy);
        public event IAQIndexEventHandler IAQIndexCallback;

        public int GetTemperature() => V<int>(Get("Temperature"), 0);

        public int GetHumidity() => V<int>(Get("Humidity"), 0);

        public int GetAirPressure() => V<int>(Get("AirPressure"), 0);

        public void GetIAQIndex(out int iaqIndex, out byte iaqIndexAccuracy)
        {
            var v = Get("IAQIndex");
            iaqIndex = V<int>(v, 0);
            iaqIndexAccuracy = V<byte>(v, 1);
        }

        public void SetTemperatureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("TemperatureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetHumidityCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("HumidityCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetAirPressureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("AirPressureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetIAQIndexCallbackConfiguration(long period, bool valueHasToChange) => Set("IAQIndexCallbackConfiguration", period, valueHasToChange);

        public BrickletAirQuality(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<int>(v, 0)));
            On("Humidity", v => HumidityCallback?.Invoke(this, V<int>(v, 0)));
            On("AirPressure", v => AirPressureCallback?.Invoke(this, V<int>(v, 0)));
            On("IAQIndex", v => IAQIndexCallback?.Invoke(this, V<int>(v, 0), V<byte>(v, 1)));
        }
    }

    public class BrickletAmbientLight : Device
    {
        public static int DEVICE_IDENTIFIER = 3;
        public delegate void IlluminanceEventHandler(BrickletAmbientLight sender, int illuminance);
        public event IlluminanceEventHandler Illuminance;

        public int GetIlluminance() => V<int>(Get("Illuminance"), 0);

        public void SetIlluminanceCallbackPeriod(long period) => Set("IlluminanceCallbackPeriod", period);

        public BrickletAmbientLight(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Illuminance", v => Illuminance?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletAmbientLightV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 4;
        public delegate void IlluminanceEventHandler(BrickletAmbientLightV2 sender, long illuminance);
        public event IlluminanceEventHandler Illuminance;

        public long GetIlluminance() => V<long>(Get("Illuminance"), 0);

        public void SetIlluminanceCallbackPeriod(long period) => Set("IlluminanceCallbackPeriod", period);

        public BrickletAmbientLightV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Illuminance", v => Illuminance?.Invoke(this, V<long>(v, 0)));
        }
    }

    public class BrickletAnalogIn : Device
    {
        public static int DEVICE_IDENTIFIER = 5;
        public delegate void AnalogValueEventHandler(BrickletAnalogIn sender, int value);
        public event AnalogValueEventHandler AnalogValue;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public byte GetRange() => V<byte>(Get("Range"), 0);

        public void SetRange(byte range) => Set("Range", range);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public BrickletAnalogIn(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValue?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletAnalogInV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 6;
        public delegate void AnalogValueEventHandler(BrickletAnalogInV2 sender, int value);
        public event AnalogValueEventHandler AnalogValue;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public BrickletAnalogInV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValue?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletAnalogInV3 : Device
    {
        public static int DEVICE_IDENTIFIER = 7;
        public delegate void VoltageEventHandler(BrickletAnalogInV3 sender, int voltage);
        public event VoltageEventHandler VoltageCallback;

        public int GetVoltage() => V<int>(Get("Voltage"), 0);

        public void SetVoltageCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("VoltageCallbackConfiguration", period, valueHasToChange, option, min, max);

        public BrickletAnalogInV3(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Voltage", v => VoltageCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletAnalogOut : Device
    {
        public static int DEVICE_IDENTIFIER = 8;
        public int GetVoltage() => V<int>(Get("Voltage"), 0);

        public void SetVoltage(int voltage) => Set("Voltage", voltage);

        public BrickletAnalogOut(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
        }
    }

    public class BrickletAnalogOutV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 9;
        public int GetInputVoltage() => V<int>(Get("InputVoltage"), 0);

        public int GetOutputVoltage() => V<int>(Get("OutputVoltage"), 0);

        public void SetOutputVoltage(int voltage) => Set("OutputVoltage", voltage);

        public BrickletAnalogOutV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
        }
    }

    public class BrickletAnalogOutV3 : Device
    {
        public static int DEVICE_IDENTIFIER = 10;
        public int GetInputVoltage() => V<int>(Get("InputVoltage"), 0);

        public int GetOutputVoltage() => V<int>(Get("OutputVoltage"), 0);

        public void SetOutputVoltage(int voltage) => Set("OutputVoltage", voltage);

        public BrickletAnalogOutV3(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
        }
    }

    public class BrickletBarometer : Device
    {
        public static int DEVICE_IDENTIFIER = 11;
        public delegate void AirPressureEventHandler(BrickletBarometer sender, int airPressure);
        public event AirPressureEventHandler AirPressure;

        public delegate void AltitudeEventHandler(BrickletBarometer sender, int altitude);
        public event AltitudeEventHandler Altitude;

        public int GetAirPressure() => V<int>(Get("AirPressure"), 0);

        public int GetAltitude() => V<int>(Get("Altitude"), 0);

        public void SetAirPressureCallbackPeriod(long period) => Set("AirPressureCallbackPeriod", period);

        public void SetAltitudeCallbackPeriod(long period) => Set("AltitudeCallbackPeriod", period);

        public BrickletBarometer(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AirPressure", v => AirPressure?.Invoke(this, V<int>(v, 0)));
            On("Altitude", v => Altitude?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletBarometerV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 12;
        public delegate void AirPressureEventHandler(BrickletBarometerV2 sender, int airPressure);
        public event AirPressureEventHandler AirPressureCallback;

        public delegate void AltitudeEventHandler(BrickletBarometerV2 sender, int altitude);
        public event AltitudeEventHandler AltitudeCallback;

        public delegate void TemperatureEventHandler(BrickletBarometerV2 sender, int temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public int GetAirPressure() => V<int>(Get("AirPressure"), 0);

        public int GetAltitude() => V<int>(Get("Altitude"), 0);

        public int GetTemperature() => V<int>(Get("Temperature"), 0);

        public void SetAirPressureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("AirPressureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetAltitudeCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("AltitudeCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetTemperatureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("TemperatureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public BrickletBarometerV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AirPressure", v => AirPressureCallback?.Invoke(this, V<int>(v, 0)));
            On("Altitude", v => AltitudeCallback?.Invoke(this, V<int>(v, 0)));
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletCO2 : Device
    {
        public static int DEVICE_IDENTIFIER = 13;
        public delegate void CO2ConcentrationEventHandler(BrickletCO2 sender, int co2Concentration);
        public event CO2ConcentrationEventHandler CO2Concentration;

        public int GetCO2Concentration() => V<int>(Get("CO2Concentration"), 0);

        public void SetCO2ConcentrationCallbackPeriod(long period) => Set("CO2ConcentrationCallbackPeriod", period);

        public BrickletCO2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("CO2Concentration", v => CO2Concentration?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletColor : Device
    {
        public static int DEVICE_IDENTIFIER = 14;
        public delegate void ColorEventHandler(BrickletColor sender, int r, int g, int b, int c);
        public event ColorEventHandler ColorCallback;

        public delegate void ColorTemperatureEventHandler(BrickletColor sender, int colorTemperature);
        public event ColorTemperatureEventHandler ColorTemperature;

        public void GetColor(out int r, out int g, out int b, out int c)
        {
            var v = Get("Color");
            r = V<int>(v, 0);
            g = V<int>(v, 1);
            b = V<int>(v, 2);
            c = V<int>(v, 3);
        }

        public int GetColorTemperature() => V<int>(Get("ColorTemperature"), 0);

        public void SetColorCallbackPeriod(long period) => Set("ColorCallbackPeriod", period);

        public void SetColorTemperatureCallbackPeriod(long period) => Set("ColorTemperatureCallbackPeriod", period);

        public BrickletColor(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Color", v => ColorCallback?.Invoke(this, V<int>(v, 0), V<int>(v, 1), V<int>(v, 2), V<int>(v, 3)));
            On("ColorTemperature", v => ColorTemperature?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletCurrent12 : Device
    {
        public static int DEVICE_IDENTIFIER = 15;
        public delegate void AnalogValueEventHandler(BrickletCurrent12 sender, int analogValue);
        public event AnalogValueEventHandler AnalogValue;

        public delegate void CurrentEventHandler(BrickletCurrent12 sender, short current);
        public event CurrentEventHandler Current;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public short GetCurrent() => V<short>(Get("Current"), 0);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public void SetCurrentCallbackPeriod(long period) => Set("CurrentCallbackPeriod", period);

        public void Calibrate() => Set("Calibrate");

        public BrickletCurrent12(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValue?.Invoke(this, V<int>(v, 0)));
            On("Current", v => Current?.Invoke(this, V<short>(v, 0)));
        }
    }

    public class BrickletCurrent25 : Device
    {
        public static int DEVICE_IDENTIFIER = 16;
        public delegate void AnalogValueEventHandler(BrickletCurrent25 sender, int analogValue);
        public event AnalogValueEventHandler AnalogValue;

        public delegate void CurrentEventHandler(BrickletCurrent25 sender, short current);
        public event CurrentEventHandler Current;

        public delegate void OverCurrentEventHandler(BrickletCurrent25 sender);
        public event OverCurrentEventHandler OverCurrentCallback;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public short GetCurrent() => V<short>(Get("Current"), 0);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public void SetCurrentCallbackPeriod(long period) => Set("CurrentCallbackPeriod", period);

        public void Calibrate() => Set("Calibrate");

        public BrickletCurrent25(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValue?.Invoke(this, V<int>(v, 0)));
            On("Current", v => Current?.Invoke(this, V<short>(v, 0)));
            On("OverCurrent", v => OverCurrentCallback?.Invoke(this));
        }
    }

    public class BrickletDistanceIR : Device
    {
        public static int DEVICE_IDENTIFIER = 17;
        public delegate void DistanceEventHandler(BrickletDistanceIR sender, int distance);
        public event DistanceEventHandler DistanceCallback;

        public delegate void AnalogValueEventHandler(BrickletDistanceIR sender, int analogValue);
        public event AnalogValueEventHandler AnalogValueCallback;

        public int GetDistance() => V<int>(Get("Distance"), 0);

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public void SetDistanceCallbackPeriod(long period) => Set("DistanceCallbackPeriod", period);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public BrickletDistanceIR(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Distance", v => DistanceCallback?.Invoke(this, V<int>(v, 0)));
            On("AnalogValue", v => AnalogValueCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletDistanceIRV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 18;
        public delegate void DistanceEventHandler(BrickletDistanceIRV2 sender, int distance);
        public event DistanceEventHandler DistanceCallback;

        public int GetDistance() => V<int>(Get("Distance"), 0);

        public void SetDistanceCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("DistanceCallbackConfiguration", period, valueHasToChange, option, min, max);

        public BrickletDistanceIRV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Distance", v => DistanceCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletDistanceUS : Device
    {
        public static int DEVICE_IDENTIFIER = 19;
        public delegate void DistanceEventHandler(BrickletDistanceUS sender, int distance);
        public event DistanceEventHandler DistanceCallback;

        public int GetDistanceValue() => V<int>(Get("DistanceValue"), 0);

        public void SetDistanceCallbackPeriod(long period) => Set("DistanceCallbackPeriod", period);

        public BrickletDistanceUS(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Distance", v => DistanceCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletDualButton : Device
    {
        public static int DEVICE_IDENTIFIER = 20;
        public delegate void StateChangedEventHandler(BrickletDualButton sender, byte buttonL, byte buttonR, byte ledL, byte ledR);
        public event StateChangedEventHandler StateChangedCallback;

        public void GetButtonState(out byte buttonL, out byte buttonR)
        {
            var v = Get("ButtonState");
            buttonL = V<byte>(v, 0);
            buttonR = V<byte>(v, 1);
        }

        public void GetLEDState(out byte ledL, out byte ledR)
        {
            var v = Get("LEDState");
            ledL = V<byte>(v, 0);
            ledR = V<byte>(v, 1);
        }

        public void SetLEDState(byte ledL, byte ledR) => Set("LEDState", ledL, ledR);

        public BrickletDualButton(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("StateChanged", v => StateChangedCallback?.Invoke(this, V<byte>(v, 0), V<byte>(v, 1), V<byte>(v, 2), V<byte>(v, 3)));
        }
    }

    public class BrickletDualButtonV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 21;
        public delegate void StateChangedEventHandler(BrickletDualButtonV2 sender, byte buttonL, byte buttonR, byte ledL, byte ledR);
        public event StateChangedEventHandler StateChangedCallback;

        public void GetButtonState(out byte buttonL, out byte buttonR)
        {
            var v = Get("ButtonState");
            buttonL = V<byte>(v, 0);
            buttonR = V<byte>(v, 1);
        }

        public void GetLEDState(out byte ledL, out byte ledR)
        {
            var v = Get("LEDState");
            ledL = V<byte>(v, 0);
            ledR = V<byte>(v, 1);
        }

        public void SetLEDState(byte ledL, byte ledR) => Set("LEDState", ledL, ledR);

        public void SetStateChangedCallbackConfiguration(bool enabled) => Set("StateChangedCallbackConfiguration", enabled);

        public BrickletDualButtonV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("StateChanged", v => StateChangedCallback?.Invoke(this, V<byte>(v, 0), V<byte>(v, 1), V<byte>(v, 2), V<byte>(v, 3)));
        }
    }

    public class BrickletDustDetector : Device
    {
        public static int DEVICE_IDENTIFIER = 22;
        public delegate void DustDensityEventHandler(BrickletDustDetector sender, int dustDensity);
        public event DustDensityEventHandler DustDensityCallback;

        public int GetDustDensity() => V<int>(Get("DustDensity"), 0);

        public void SetDustDensityCallbackPeriod(long period) => Set("DustDensityCallbackPeriod", period);

        public BrickletDustDetector(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("DustDensity", v => DustDensityCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletGPS : Device
    {
        public static int DEVICE_IDENTIFIER = 23;
        public delegate void AltitudeEventHandler(BrickletGPS sender, int altitude, int geoidalSeparation);
        public event AltitudeEventHandler AltitudeCallback;

        public delegate void CoordinatesEventHandler(BrickletGPS sender, long latitude, char ns, long longitude, char ew, int pdop, int hdop, int vdop, int epe);
        public event CoordinatesEventHandler CoordinatesCallback;

        public delegate void MotionEventHandler(BrickletGPS sender, long course, long speed);
        public event MotionEventHandler MotionCallback;

        public delegate void StatusEventHandler(BrickletGPS sender, byte fix, byte satellitesView, byte satellitesUsed);
        public event StatusEventHandler StatusCallback;

        public void GetAltitude(out int altitude, out int geoidalSeparation)
        {
            var v = Get("Altitude");
            altitude = V<int>(v, 0);
            geoidalSeparation = V<int>(v, 1);
        }

        public void GetCoordinates(out long latitude, out char ns, out long longitude, out char ew, out int pdop, out int hdop, out int vdop, out int epe)
        {
            var v = Get("Coordinates");
            latitude = V<long>(v, 0);
            ns = V<char>(v, 1);
            longitude = V<long>(v, 2);
            ew = V<char>(v, 3);
            pdop = V<int>(v, 4);
            hdop = V<int>(v, 5);
            vdop = V<int>(v, 6);
            epe = V<int>(v, 7);
        }

        public void GetMotion(out long course, out long speed)
        {
            var v = Get("Motion");
            course = V<long>(v, 0);
            speed = V<long>(v, 1);
        }

        public void GetStatus(out byte fix, out byte satellitesView, out byte satellitesUsed)
        {
            var v = Get("Status");
            fix = V<byte>(v, 0);
            satellitesView = V<byte>(v, 1);
            satellitesUsed = V<byte>(v, 2);
        }

        public void SetAltitudeCallbackPeriod(long period) => Set("AltitudeCallbackPeriod", period);

        public void SetCoordinatesCallbackPeriod(long period) => Set("CoordinatesCallbackPeriod", period);

        public void SetMotionCallbackPeriod(long period) => Set("MotionCallbackPeriod", period);

        public void SetStatusCallbackPeriod(long period) => Set("StatusCallbackPeriod", period);

        public BrickletGPS(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Altitude", v => AltitudeCallback?.Invoke(this, V<int>(v, 0), V<int>(v, 1)));
            On("Coordinates", v => CoordinatesCallback?.Invoke(this, V<long>(v, 0), V<char>(v, 1), V<long>(v, 2), V<char>(v, 3), V<int>(v, 4), V<int>(v, 5), V<int>(v, 6), V<int>(v, 7)));
            On("Motion", v => MotionCallback?.Invoke(this, V<long>(v, 0), V<long>(v, 1)));
            On("Status", v => StatusCallback?.Invoke(this, V<byte>(v, 0), V<byte>(v, 1), V<byte>(v, 2)));
        }
    }

    public class BrickletGPSV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 24;
        public delegate void AltitudeEventHandler(BrickletGPSV2 sender, int altitude, int geoidalSeparation);
        public event AltitudeEventHandler AltitudeCallback;

        public delegate void CoordinatesEventHandler(BrickletGPSV2 sender, long latitude, char ns, long longitude, char ew);
        public event CoordinatesEventHandler CoordinatesCallback;

        public delegate void MotionEventHandler(BrickletGPSV2 sender, long course, long speed);
        public event MotionEventHandler MotionCallback;

        public delegate void StatusEventHandler(BrickletGPSV2 sender, bool hasFix, byte satellitesView);
        public event StatusEventHandler StatusCallback;

        public void GetAltitude(out int altitude, out int geoidalSeparation)
        {
            var v = Get("Altitude");
            altitude = V<int>(v, 0);
            geoidalSeparation = V<int>(v, 1);
        }

        public void GetCoordinates(out long latitude, out char ns, out long longitude, out char ew)
        {
            var v = Get("Coordinates");
            latitude = V<long>(v, 0);
            ns = V<char>(v, 1);
            longitude = V<long>(v, 2);
            ew = V<char>(v, 3);
        }

        public void GetMotion(out long course, out long speed)
        {
            var v = Get("Motion");
            course = V<long>(v, 0);
            speed = V<long>(v, 1);
        }

        public void GetStatus(out bool hasFix, out byte satellitesView)
        {
            var v = Get("Status");
            hasFix = V<bool>(v, 0);
            satellitesView = V<byte>(v, 1);
        }

        public void SetAltitudeCallbackPeriod(long period) => Set("AltitudeCallbackPeriod", period);

        public void SetCoordinatesCallbackPeriod(long period) => Set("CoordinatesCallbackPeriod", period);

        public void SetMotionCallbackPeriod(long period) => Set("MotionCallbackPeriod", period);

        public void SetStatusCallbackPeriod(long period) => Set("StatusCallbackPeriod", period);

        public BrickletGPSV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Altitude", v => AltitudeCallback?.Invoke(this, V<int>(v, 0), V<int>(v, 1)));
            On("Coordinates", v => CoordinatesCallback?.Invoke(this, V<long>(v, 0), V<char>(v, 1), V<long>(v, 2), V<char>(v, 3)));
            On("Motion", v => MotionCallback?.Invoke(this, V<long>(v, 0), V<long>(v, 1)));
            On("Status", v => StatusCallback?.Invoke(this, V<bool>(v, 0), V<byte>(v, 1)));
        }
    }

    public class BrickletHumidity : Device
    {
        public static int DEVICE_IDENTIFIER = 25;
        public delegate void AnalogValueEventHandler(BrickletHumidity sender, int value);
        public event AnalogValueEventHandler AnalogValue;

        public delegate void HumidityEventHandler(BrickletHumidity sender, int humidity);
        public event HumidityEventHandler HumidityCallback;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public int GetHumidity() => V<int>(Get("Humidity"), 0);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public void SetHumidityCallbackPeriod(long period) => Set("HumidityCallbackPeriod", period);

        public BrickletHumidity(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValue?.Invoke(this, V<int>(v, 0)));
            On("Humidity", v => HumidityCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletHumidityV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 26;
        public delegate void HumidityEventHandler(BrickletHumidityV2 sender, int humidity);
        public event HumidityEventHandler HumidityCallback;

        public delegate void TemperatureEventHandler(BrickletHumidityV2 sender, short temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public int GetHumidity() => V<int>(Get("Humidity"), 0);

        public short GetTemperature() => V<short>(Get("Temperature"), 0);

        public void SetHumidityCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("HumidityCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetTemperatureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("TemperatureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public BrickletHumidityV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Humidity", v => HumidityCallback?.Invoke(this, V<int>(v, 0)));
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<short>(v, 0)));
        }
    }

    public class BrickletLaserRangeFinder : Device
    {
        public static int DEVICE_IDENTIFIER = 27;
        public delegate void DistanceEventHandler(BrickletLaserRangeFinder sender, int distance);
        public event DistanceEventHandler DistanceCallback;

        public delegate void VelocityEventHandler(BrickletLaserRangeFinder sender, short velocity);
        public event VelocityEventHandler VelocityCallback;

        public int GetDistance() => V<int>(Get("Distance"), 0);

        public short GetVelocity() => V<short>(Get("Velocity"), 0);

        public byte GetMode() => V<byte>(Get("Mode"), 0);

        public void SetMode(byte mode) => Set("Mode", mode);

        public void GetConfiguration(out byte acquisitionCount, out bool enableQuickTermination, out byte thresholdValue, out int measurementFrequency)
        {
            var v = Get("Configuration");
            acquisitionCount = V<byte>(v, 0);
            enableQuickTermination = V<bool>(v, 1);
            thresholdValue = V<byte>(v, 2);
            measurementFrequency = V<int>(v, 3);
        }

        public void SetConfiguration(byte acquisitionCount, bool enableQuickTermination, byte thresholdValue, int measurementFrequency) => Set("Configuration", acquisitionCount, enableQuickTermination, thresholdValue, measurementFrequency);

        public void SetDistanceCallbackPeriod(long period) => Set("DistanceCallbackPeriod", period);

        public void SetVelocityCallbackPeriod(long period) => Set("VelocityCallbackPeriod", period);

        public BrickletLaserRangeFinder(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Distance", v => DistanceCallback?.Invoke(this, V<int>(v, 0)));
            On("Velocity", v => VelocityCallback?.Invoke(this, V<short>(v, 0)));
        }
    }

    public class BrickletLEDStrip : Device
    {
        public static int DEVICE_IDENTIFIER = 28;
        public delegate void FrameRenderedEventHandler(BrickletLEDStrip sender, int length);
        public event FrameRenderedEventHandler FrameRenderedCallback;

        public int GetFrameDuration() => V<int>(Get("FrameDuration"), 0);

        public void SetFrameDuration(int duration) => Set("FrameDuration", duration);

        public int GetChipType() => V<int>(Get("ChipType"), 0);

        public void SetChipType(int chip) => Set("ChipType", chip);

        public byte GetChannelMapping() => V<byte>(Get("ChannelMapping"), 0);

        public void SetChannelMapping(byte mapping) => Set("ChannelMapping", mapping);

        public void SetRGBValues(int index, byte length, byte[] r, byte[] g, byte[] b) => Set("RGBValues", index, length, r, g, b);

        public void SetRGBWValues(int index, byte length, byte[] r, byte[] g, byte[] b, byte[] w) => Set("RGBWValues", index, length, r, g, b, w);

        public BrickletLEDStrip(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("FrameRendered", v => FrameRenderedCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletLEDStripV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 29;
        public delegate void FrameStartedEventHandler(BrickletLEDStripV2 sender, int length);
        public event FrameStartedEventHandler FrameStartedCallback;

        public int GetFrameDuration() => V<int>(Get("FrameDuration"), 0);

        public void SetFrameDuration(int duration) => Set("FrameDuration", duration);

        public int GetChipType() => V<int>(Get("ChipType"), 0);

        public void SetChipType(int chip) => Set("ChipType", chip);

        public byte GetChannelMapping() => V<byte>(Get("ChannelMapping"), 0);

        public void SetChannelMapping(byte mapping) => Set("ChannelMapping", mapping);

        public void SetLEDValues(int index, byte[] value) => Set("LEDValues", index, value);

        public BrickletLEDStripV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("FrameStarted", v => FrameStartedCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletLinearPoti : Device
    {
        public static int DEVICE_IDENTIFIER = 30;
        public delegate void AnalogValueEventHandler(BrickletLinearPoti sender, int value);
        public event AnalogValueEventHandler AnalogValueCallback;

        public delegate void PositionEventHandler(BrickletLinearPoti sender, int position);
        public event PositionEventHandler PositionCallback;

        public int GetAnalogValue() => V<int>(Get("AnalogValue"), 0);

        public int GetPosition() => V<int>(Get("Position"), 0);

        public void SetAnalogValueCallbackPeriod(long period) => Set("AnalogValueCallbackPeriod", period);

        public void SetPositionCallbackPeriod(long period) => Set("PositionCallbackPeriod", period);

        public BrickletLinearPoti(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AnalogValue", v => AnalogValueCallback?.Invoke(this, V<int>(v, 0)));
            On("Position", v => PositionCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletMoisture : Device
    {
        public static int DEVICE_IDENTIFIER = 31;
        public delegate void MoistureEventHandler(BrickletMoisture sender, int moisture);
        public event MoistureEventHandler MoistureCallback;

        public int GetMoistureValue() => V<int>(Get("MoistureValue"), 0);

        public void SetMoistureCallbackPeriod(long period) => Set("MoistureCallbackPeriod", period);

        public BrickletMoisture(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Moisture", v => MoistureCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletMotionDetector : Device
    {
        public static int DEVICE_IDENTIFIER = 32;
        public delegate void MotionDetectedEventHandler(BrickletMotionDetector sender);
        public event MotionDetectedEventHandler MotionDetectedCallback;

        public delegate void DetectionCycleEndedEventHandler(BrickletMotionDetector sender);
        public event DetectionCycleEndedEventHandler DetectionCycleEndedCallback;

        public byte GetMotionDetected() => V<byte>(Get("MotionDetected"), 0);

        public BrickletMotionDetector(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("MotionDetected", v => MotionDetectedCallback?.Invoke(this));
            On("DetectionCycleEnded", v => DetectionCycleEndedCallback?.Invoke(this));
        }
    }

    public class BrickletMotionDetectorV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 33;
        public delegate void MotionDetectedEventHandler(BrickletMotionDetectorV2 sender);
        public event MotionDetectedEventHandler MotionDetectedCallback;

        public delegate void DetectionCycleEndedEventHandler(BrickletMotionDetectorV2 sender);
        public event DetectionCycleEndedEventHandler DetectionCycleEndedCallback;

        public byte GetMotionDetected() => V<byte>(Get("MotionDetected"), 0);

        public void GetIndicator(out byte topLeft, out byte topRight, out byte bottom)
        {
            var v = Get("Indicator");
            topLeft = V<byte>(v, 0);
            topRight = V<byte>(v, 1);
            bottom = V<byte>(v, 2);
        }

        public void SetIndicator(byte topLeft, byte topRight, byte bottom) => Set("Indicator", topLeft, topRight, bottom);

        public byte GetSensitivity() => V<byte>(Get("Sensitivity"), 0);

        public void SetSensitivity(byte sensitivity) => Set("Sensitivity", sensitivity);

        public BrickletMotionDetectorV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("MotionDetected", v => MotionDetectedCallback?.Invoke(this));
            On("DetectionCycleEnded", v => DetectionCycleEndedCallback?.Invoke(this));
        }
    }

    public class BrickletNFC : Device
    {
        public static int DEVICE_IDENTIFIER = 34;
        public delegate void ReaderStateChangedEventHandler(BrickletNFC sender, byte state, bool idle);
        public event ReaderStateChangedEventHandler ReaderStateChangedCallback;

        public delegate void CardemuStateChangedEventHandler(BrickletNFC sender, byte state, bool idle);
        public event CardemuStateChangedEventHandler CardemuStateChangedCallback;

        public delegate void P2PStateChangedEventHandler(BrickletNFC sender, byte state, bool idle);
        public event P2PStateChangedEventHandler P2PStateChangedCallback;

        public void ReaderGetTagID(out byte tagType, out byte[] tagId)
        {
            var v = Get("ReaderTagID");
            tagType = V<byte>(v, 0);
            tagId = V<byte[]>(v, 1);
        }

        public void ReaderGetState(out byte state, out bool idle)
        {
            var v = Get("ReaderState");
            state = V<byte>(v, 0);
            idle = V<bool>(v, 1);
        }

        public void P2PGetState(out byte state, out bool idle)
        {
            var v = Get("P2PState");
            state = V<byte>(v, 0);
            idle = V<bool>(v, 1);
        }

        public void CardemuGetState(out byte state, out bool idle)
        {
            var v = Get("CardemuState");
            state = V<byte>(v, 0);
            idle = V<bool>(v, 1);
        }

        public void ReaderRequestTagID() => Set("ReaderRequestTagID");

        public void ReaderRequestPage(int page, int length) => Set("ReaderRequestPage", page, length);

        public void ReaderRequestNDEF() => Set("ReaderRequestNDEF");

        public byte[] ReaderReadPage() => V<byte[]>(Get("ReaderPage"), 0);

        public byte[] ReaderReadNDEF() => V<byte[]>(Get("ReaderNDEF"), 0);

        public void ReaderWritePage(int page, byte[] data) => Set("ReaderWritePage", page, data);

        public void ReaderWriteNDEF(byte[] ndef) => Set("ReaderWriteNDEF", ndef);

        public void ReaderAuthenticateMifareClassicPage(int page, byte keyNumber, byte[] key) => Set("ReaderAuthenticateMifareClassicPage", page, keyNumber, key);

        public void P2PStartDiscovery() => Set("P2PStartDiscovery");

        public void P2PStartTransfer(byte transfer) => Set("P2PStartTransfer", transfer);

        public void P2PWriteNDEF(byte[] ndef) => Set("P2PWriteNDEF", ndef);

        public byte[] P2PReadNDEF() => V<byte[]>(Get("P2PNDEF"), 0);

        public void CardemuStartDiscovery() => Set("CardemuStartDiscovery");

        public void CardemuStartTransfer(byte transfer) => Set("CardemuStartTransfer", transfer);

        public void CardemuWriteNDEF(byte[] ndef) => Set("CardemuWriteNDEF", ndef);

        public BrickletNFC(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("ReaderStateChanged", v => ReaderStateChangedCallback?.Invoke(this, V<byte>(v, 0), V<bool>(v, 1)));
            On("CardemuStateChanged", v => CardemuStateChangedCallback?.Invoke(this, V<byte>(v, 0), V<bool>(v, 1)));
            On("P2PStateChanged", v => P2PStateChangedCallback?.Invoke(this, V<byte>(v, 0), V<bool>(v, 1)));
        }
    }

    public class BrickletNFCRFID : Device
    {
        public static int DEVICE_IDENTIFIER = 35;
        public delegate void StateChangedEventHandler(BrickletNFCRFID sender, byte state, bool idle);
        public event StateChangedEventHandler StateChangedCallback;

        public byte[] GetPage() => V<byte[]>(Get("Page"), 0);

        public void GetTagID(out byte tagType, out byte idLength, out byte[] tagId)
        {
            var v = Get("TagID");
            tagType = V<byte>(v, 0);
            idLength = V<byte>(v, 1);
            tagId = V<byte[]>(v, 2);
        }

        public void GetState(out byte state, out bool idle)
        {
            var v = Get("State");
            state = V<byte>(v, 0);
            idle = V<bool>(v, 1);
        }

        public void WritePage(int page, byte[] data) => Set("WritePage", page, data);

        public BrickletNFCRFID(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("StateChanged", v => StateChangedCallback?.Invoke(this, V<byte>(v, 0), V<bool>(v, 1)));
        }
    }

    public class BrickletOutdoorWeather : Device
    {
        public static int DEVICE_IDENTIFIER = 36;
        public delegate void SensorDataEventHandler(BrickletOutdoorWeather sender, byte identifier, short temperature, byte humidity);
        public event SensorDataEventHandler SensorDataCallback;

        public delegate void StationDataEventHandler(BrickletOutdoorWeather sender, byte identifier, short temperature, byte humidity, long windSpeed, long gustSpeed, long rain, byte windDirection, bool batteryLow);
        public event StationDataEventHandler StationDataCallback;

        public byte[] GetSensorIdentifiers() => V<byte[]>(Get("SensorIdentifiers"), 0);

        public byte[] GetStationIdentifiers() => V<byte[]>(Get("StationIdentifiers"), 0);

        public void GetSensorData(byte identifier, out short temperature, out byte humidity, out int lastChange)
        {
            var v = Get("SensorData", identifier);
            temperature = V<short>(v, 0);
            humidity = V<byte>(v, 1);
            lastChange = V<int>(v, 2);
        }

        public void GetStationData(byte identifier, out short temperature, out byte humidity, out long windSpeed, out long gustSpeed, out long rain, out byte windDirection, out bool batteryLow, out int lastChange)
        {
            var v = Get("StationData", identifier);
            temperature = V<short>(v, 0);
            humidity = V<byte>(v, 1);
            windSpeed = V<long>(v, 2);
            gustSpeed = V<long>(v, 3);
            rain = V<long>(v, 4);
            windDirection = V<byte>(v, 5);
            batteryLow = V<bool>(v, 6);
            lastChange = V<int>(v, 7);
        }

        public void SetSensorCallbackConfiguration(bool enableCallback) => Set("SensorCallbackConfiguration", enableCallback);

        public void SetStationCallbackConfiguration(bool enableCallback) => Set("StationCallbackConfiguration", enableCallback);

        public BrickletOutdoorWeather(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("SensorData", v => SensorDataCallback?.Invoke(this, V<byte>(v, 0), V<short>(v, 1), V<byte>(v, 2)));
            On("StationData", v => StationDataCallback?.Invoke(this, V<byte>(v, 0), V<short>(v, 1), V<byte>(v, 2), V<long>(v, 3), V<long>(v, 4), V<long>(v, 5), V<byte>(v, 6), V<bool>(v, 7)));
        }
    }

    public class BrickletParticulateMatter : Device
    {
        public static int DEVICE_IDENTIFIER = 37;
        public delegate void PMConcentrationEventHandler(BrickletParticulateMatter sender, int pm10, int pm25, int pm100);
        public event PMConcentrationEventHandler PMConcentrationCallback;

        public delegate void PMCountEventHandler(BrickletParticulateMatter sender, int greater03um, int greater05um, int greater10um, int greater25um, int greater50um, int greater100um);
        public event PMCountEventHandler PMCountCallback;

        public void GetPMConcentration(out int pm10, out int pm25, out int pm100)
        {
            var v = Get("PMConcentration");
            pm10 = V<int>(v, 0);
            pm25 = V<int>(v, 1);
            pm100 = V<int>(v, 2);
        }

        public void GetPMCount(out int greater03um, out int greater05um, out int greater10um, out int greater25um, out int greater50um, out int greater100um)
        {
            var v = Get("PMCount");
            greater03um = V<int>(v, 0);
            greater05um = V<int>(v, 1);
            greater10um = V<int>(v, 2);
            greater25um = V<int>(v, 3);
            greater50um = V<int>(v, 4);
            greater100um = V<int>(v, 5);
        }

        public void SetPMConcentrationCallbackConfiguration(long period, bool valueHasToChange) => Set("PMConcentrationCallbackConfiguration", period, valueHasToChange);

        public void SetPMCountCallbackConfiguration(long period, bool valueHasToChange) => Set("PMCountCallbackConfiguration", period, valueHasToChange);

        public BrickletParticulateMatter(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("PMConcentration", v => PMConcentrationCallback?.Invoke(this, V<int>(v, 0), V<int>(v, 1), V<int>(v, 2)));
            On("PMCount", v => PMCountCallback?.Invoke(this, V<int>(v, 0), V<int>(v, 1), V<int>(v, 2), V<int>(v, 3), V<int>(v, 4), V<int>(v, 5)));
        }
    }

    public class BrickletPTC : Device
    {
        public static int DEVICE_IDENTIFIER = 38;
        public delegate void ResistanceEventHandler(BrickletPTC sender, int resistance);
        public event ResistanceEventHandler ResistanceCallback;

        public delegate void TemperatureEventHandler(BrickletPTC sender, int temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public int GetResistance() => V<int>(Get("Resistance"), 0);

        public int GetTemperature() => V<int>(Get("Temperature"), 0);

        public void SetResistanceCallbackPeriod(long period) => Set("ResistanceCallbackPeriod", period);

        public void SetTemperatureCallbackPeriod(long period) => Set("TemperatureCallbackPeriod", period);

        public BrickletPTC(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Resistance", v => ResistanceCallback?.Invoke(this, V<int>(v, 0)));
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletPTCV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 39;
        public delegate void ResistanceEventHandler(BrickletPTCV2 sender, int resistance);
        public event ResistanceEventHandler ResistanceCallback;

        public delegate void TemperatureEventHandler(BrickletPTCV2 sender, int temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public int GetResistance() => V<int>(Get("Resistance"), 0);

        public int GetTemperature() => V<int>(Get("Temperature"), 0);

        public void SetResistanceCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("ResistanceCallbackConfiguration", period, valueHasToChange, option, min, max);

        public void SetTemperatureCallbackConfiguration(long period, bool valueHasToChange, char option, int min, int max) => Set("TemperatureCallbackConfiguration", period, valueHasToChange, option, min, max);

        public BrickletPTCV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Resistance", v => ResistanceCallback?.Invoke(this, V<int>(v, 0)));
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<int>(v, 0)));
        }
    }

    public class BrickletRemoteSwitch : Device
    {
        public static int DEVICE_IDENTIFIER = 40;
        public delegate void SwitchingDoneEventHandler(BrickletRemoteSwitch sender);
        public event SwitchingDoneEventHandler SwitchingDoneCallback;

        public byte GetRepeats() => V<byte>(Get("Repeats"), 0);

        public void SetRepeats(byte repeats) => Set("Repeats", repeats);

        public byte GetSwitchingState() => V<byte>(Get("SwitchingState"), 0);

        public void SwitchSocketA(byte houseCode, byte receiverCode, byte switchTo) => Set("SwitchSocketA", houseCode, receiverCode, switchTo);

        public void SwitchSocketB(long address, byte unit, byte switchTo) => Set("SwitchSocketB", address, unit, switchTo);

        public void SwitchSocketC(char systemCode, byte deviceCode, byte switchTo) => Set("SwitchSocketC", systemCode, deviceCode, switchTo);

        public BrickletRemoteSwitch(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("SwitchingDone", v => SwitchingDoneCallback?.Invoke(this));
        }
    }

    public class BrickletRemoteSwitchV2 : Device
    {
        public static int DEVICE_IDENTIFIER = 41;
        public delegate void SwitchingDoneEventHandler(BrickletRemoteSwitchV2 sender);
        public event SwitchingDoneEventHandler SwitchingDoneCallback;

        public delegate void RemoteStatusAEventHandler(BrickletRemoteSwitchV2 sender, byte houseCode, byte receiverCode, byte switchTo, int repeats);
        public event RemoteStatusAEventHandler RemoteStatusACallback;

        public delegate void RemoteStatusBEventHandler(BrickletRemoteSwitchV2 sender, long address, byte unit, byte switchTo, byte dimValue, int repeats);
        public event RemoteStatusBEventHandler RemoteStatusBCallback;

        public delegate void RemoteStatusCEventHandler(BrickletRemoteSwitchV2 sender, char systemCode, byte deviceCode, byte switchTo, int repeats);
        public event RemoteStatusCEventHandler RemoteStatusCCallback;

        public byte GetRepeats() => V<byte>(Get("Repeats"), 0);

        public void SetRepeats(byte repeats) => Set("Repeats", repeats);

        public byte GetSwitchingState() => V<byte>(Get("SwitchingState"), 0);

        public void GetRemoteConfiguration(out byte remoteType, out int minimumRepeats, out bool callbackEnabled)
        {
            var v = Get("RemoteConfiguration");
            remoteType = V<byte>(v, 0);
            minimumRepeats = V<int>(v, 1);
            callbackEnabled = V<bool>(v, 2);
        }

        public void SetRemoteConfiguration(byte remoteType, int minimumRepeats, bool callbackEnabled) => Set("RemoteConfiguration", remoteType, minimumRepeats, callbackEnabled);

        public void GetRemoteStatusA(out byte houseCode, out byte receiverCode, out byte switchTo, out int repeats)
        {
            var v = Get("RemoteStatusA");
            houseCode = V<byte>(v, 0);
            receiverCode = V<byte>(v, 1);
            switchTo = V<byte>(v, 2);
            repeats = V<int>(v, 3);
        }

        public void GetRemoteStatusB(out long address, out byte unit, out byte switchTo, out byte dimValue, out int repeats)
        {
            var v = Get("RemoteStatusB");
            address = V<long>(v, 0);
            unit = V<byte>(v, 1);
            switchTo = V<byte>(v, 2);
            dimValue = V<byte>(v, 3);
            repeats = V<int>(v, 4);
        }

        public void GetRemoteStatusC(out char systemCode, out byte deviceCode, out byte switchTo, out int repeats)
        {
            var v = Get("RemoteStatusC");
            systemCode = V<char>(v, 0);
            deviceCode = V<byte>(v, 1);
            switchTo = V<byte>(v, 2);
            repeats = V<int>(v, 3);
        }

        public void SwitchSocketA(byte houseCode, byte receiverCode, byte switchTo) => Set("SwitchSocketA", houseCode, receiverCode, switchTo);

        public void SwitchSocketB(long address, byte unit, byte switchTo) => Set("SwitchSocketB", address, unit, switchTo);

        public void SwitchSocketC(char systemCode, byte deviceCode, byte switchTo) => Set("SwitchSocketC", systemCode, deviceCode, switchTo);

        public BrickletRemoteSwitchV2(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("SwitchingDone", v => SwitchingDoneCallback?.Invoke(this));
            On("RemoteStatusA", v => RemoteStatusACallback?.Invoke(this, V<byte>(v, 0), V<byte>(v, 1), V<byte>(v, 2), V<int>(v, 3)));
            On("RemoteStatusB", v => RemoteStatusBCallback?.Invoke(this, V<long>(v, 0), V<byte>(v, 1), V<byte>(v, 2), V<byte>(v, 3), V<int>(v, 4)));
            On("RemoteStatusC", v => RemoteStatusCCallback?.Invoke(this, V<char>(v, 0), V<byte>(v, 1), V<byte>(v, 2), V<int>(v, 3)));
        }
    }

    public class BrickletRGBLED : Device
    {
        public static int DEVICE_IDENTIFIER = 42;
        public void GetRGBValue(out byte r, out byte g, out byte b)
        {
            var v = Get("RGBValue");
            r = V<byte>(v, 0);
            g = V<byte>(v, 1);
            b = V<byte>(v, 2);
        }

        public void SetRGBValue(byte r, byte g, byte b) => Set("RGBValue", r, g, b);

        public BrickletRGBLED(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
        }
    }

    public class BrickletRGBLEDButton : Device
    {
        public static int DEVICE_IDENTIFIER = 43;
        public delegate void ButtonStateChangedEventHandler(BrickletRGBLEDButton sender, byte state);
        public event ButtonStateChangedEventHandler ButtonStateChangedCallback;

        public void GetColor(out byte red, out byte green, out byte blue)
        {
            var v = Get("Color");
            red = V<byte>(v, 0);
            green = V<byte>(v, 1);
            blue = V<byte>(v, 2);
        }

        public void SetColor(byte red, byte green, byte blue) => Set("Color", red, green, blue);

        public byte GetButtonState() => V<byte>(Get("ButtonState"), 0);

        public BrickletRGBLEDButton(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("ButtonStateChanged", v => ButtonStateChangedCallback?.Invoke(this, V<byte>(v, 0)));
        }
    }

    public class BrickletRGBLEDMatrix : Device
    {
        public static int DEVICE_IDENTIFIER = 44;
        public delegate void FrameStartedEventHandler(BrickletRGBLEDMatrix sender, long frameNumber);
        public event FrameStartedEventHandler FrameStartedCallback;

        public int GetFrameDuration() => V<int>(Get("FrameDuration"), 0);

        public void SetFrameDuration(int duration) => Set("FrameDuration", duration);

        public void SetRed(byte[] red) => Set("Red", red);

        public void SetGreen(byte[] green) => Set("Green", green);

        public void SetBlue(byte[] blue) => Set("Blue", blue);

        public BrickletRGBLEDMatrix(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("FrameStarted", v => FrameStartedCallback?.Invoke(this, V<long>(v, 0)));
        }
    }

    public class BrickletTemperature : Device
    {
        public static int DEVICE_IDENTIFIER = 45;
        public delegate void TemperatureEventHandler(BrickletTemperature sender, short temperature);
        public event TemperatureEventHandler TemperatureCallback;

        public short GetTemperature() => V<short>(Get("Temperature"), 0);

        public void SetTemperatureCallbackPeriod(long period) => Set("TemperatureCallbackPeriod", period);

        public BrickletTemperature(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("Temperature", v => TemperatureCallback?.Invoke(this, V<short>(v, 0)));
        }
    }

    public class BrickletTemperatureIR : Device
    {
        public static int DEVICE_IDENTIFIER = 46;
        public delegate void AmbientTemperatureEventHandler(BrickletTemperatureIR sender, short temperature);
        public event AmbientTemperatureEventHandler AmbientTemperatureCallback;

        public delegate void ObjectTemperatureEventHandler(BrickletTemperatureIR sender, short temperature);
        public event ObjectTemperatureEventHandler ObjectTemperatureCallback;

        public short GetAmbientTemperature() => V<short>(Get("AmbientTemperature"), 0);

        public short GetObjectTemperature() => V<short>(Get("ObjectTemperature"), 0);

        public int GetEmissivity() => V<int>(Get("Emissivity"), 0);

        public void SetEmissivity(int emissivity) => Set("Emissivity", emissivity);

        public void SetAmbientTemperatureCallbackPeriod(long period) => Set("AmbientTemperatureCallbackPeriod", period);

        public void SetObjectTemperatureCallbackPeriod(long period) => Set("ObjectTemperatureCallbackPeriod", period);

        public BrickletTemperatureIR(string uid, IPConnection ipcon)
            : base(uid, ipcon)
        {
            On("AmbientTemperature", v => AmbientTemperatureCallback?.Invoke(this, V<short>(v, 0)));
            On("ObjectTemperature", v => ObjectTemperatureCallback?.Invoke(this, V<short>(v, 0)));
        }
    }
}

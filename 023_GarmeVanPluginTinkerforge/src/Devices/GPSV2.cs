using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;


namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Helper(with V2 values) class for Coordinates object that returns values in an easier readable way (only for this bricklet).
    /// </summary>
    public class GPSCoordinates2
    {
        /// <summary>
        /// Direction
        /// </summary>
        public char EW;

        /// <summary>
        /// Latitude
        /// </summary>
        public long Latitude;

        /// <summary>
        /// Longitude
        /// </summary>
        public long Longitude;

        /// <summary>
        /// Direction
        /// </summary>
        public char NS;

        public GPSCoordinates2()
        {
        }

        public GPSCoordinates2(long latitude, char ns, long longitude, char ew)
        {
            this.Latitude = latitude;
            this.NS = ns;
            this.Longitude = longitude;
            this.EW = ew;
        }
    }

    /// <summary>
    /// Class for the motion data. (GPS Bricklet V1 & V2)
    /// </summary>
    public class MotionData
    {
        /// <summary>
        /// Direction (Heading of the Bricklet in °)
        /// </summary>
        public long Course;

        /// <summary>
        /// Speed (in km/h)
        /// </summary>
        public long Speed;

        public MotionData()
        {
        }

        public MotionData(long course, long speed)
        {
            this.Course = course;
            this.Speed = speed;
        }
    }

    /// <summary>
    /// Class for the altitude data. (GPS Bricklet V1 & V2)
    /// </summary>
    public class AltitudeData
    {
        /// <summary>
        /// Altitude absolute to sea level.
        /// </summary>
        public int Altitude;

        /// <summary>
        /// GeoidalSeparation
        /// </summary>
        public int GeoidalSeparation;

        public AltitudeData()
        {
        }

        public AltitudeData(int altitude, int geoidalSeparation)
        {
            this.Altitude = altitude;
            this.GeoidalSeparation = geoidalSeparation;
        }
    }

    /// <summary>
    /// Helper(with V2 values) class that represents the serializable GPS status.
    /// </summary>
    public class GPSStatus2
    {
        /// <summary>
        /// Is GPS Fix
        /// </summary>
        public bool HasFix;

        /// <summary>
        /// Number of satellites in view.
        /// </summary>
        public byte SatellitesView;

        public GPSStatus2()
        {
        }

        public GPSStatus2(bool hasFix, byte satellitesView)
        {
            this.HasFix = hasFix;
            this.SatellitesView = satellitesView;
        }
    }

    public class GPSV2SensorData
    {
        public AltitudeData Altitude;
        public GPSCoordinates2 Coordinates;
        public MotionData Motion;
        public GPSStatus2 Status;
    }

    /// <summary>
    /// Represents a Tinkerforge GPS bricklet.
    /// </summary>
    [Device("Tinkerforge.GPSV2")]
    public class GPSV2 : TinkerforgeSensor<GPSV2SensorData, BrickletGPSV2>
    {

        public GPSV2(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the Motion of the GPS bricklet.
        /// </summary>
        [RPC]
        public MotionData Motion
        {
            get
            {
                long course, speed;
                bricklet.GetMotion(out course, out speed);
                return new MotionData(course, speed);
            }
        }

        /// <summary>
        /// Gets the Altitude of the GPS bricklet.
        /// </summary>
        [RPC]
        public AltitudeData Altitude
        {
            get
            {
                int altitude, geoidalSeparation;
                bricklet.GetAltitude(out altitude, out geoidalSeparation);
                return new AltitudeData(altitude, geoidalSeparation);
            }
        }

        /// <summary>
        /// Gets the Coordinates of the GPS bricklet.
        /// </summary>
        [RPC]
        public GPSCoordinates2 Coordinates
        {
            get
            {
                long latitude, longitude;
                char ns, ew;
                bricklet.GetCoordinates(out latitude, out ns, out longitude, out ew);
                return new GPSCoordinates2(latitude, ns, longitude, ew);
            }
        }

        /// <summary>
        /// Gets the GPS Status.
        /// </summary>
        [RPC]
        public GPSStatus2 Status
        {
            get
            {
                bool hasFix; byte satellitesView;
                bricklet.GetStatus(out hasFix, out satellitesView);
                return new GPSStatus2(hasFix, satellitesView);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AltitudeCallback += Bricklet_AltitudeCallback;
            bricklet.CoordinatesCallback += Bricklet_CoordinatesCallback;
            bricklet.MotionCallback += Bricklet_MotionCallback;
            bricklet.StatusCallback += Bricklet_StatusCallback;
            bricklet.SetAltitudeCallbackPeriod(100);
            bricklet.SetCoordinatesCallbackPeriod(100);
            bricklet.SetMotionCallbackPeriod(100);
            bricklet.SetStatusCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.AltitudeCallback -= Bricklet_AltitudeCallback;
            bricklet.CoordinatesCallback -= Bricklet_CoordinatesCallback;
            bricklet.MotionCallback -= Bricklet_MotionCallback;
            bricklet.StatusCallback -= Bricklet_StatusCallback;
            bricklet.SetAltitudeCallbackPeriod(0);
            bricklet.SetCoordinatesCallbackPeriod(0);
            bricklet.SetMotionCallbackPeriod(0);
            bricklet.SetStatusCallbackPeriod(0);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the Coordinate changed.
        /// </summary>
        [RPC]
        public event CoordinatesChangedEventHandler2 CoordinatesChanged;

        /// <summary>
        /// Fires when the Motion changed.
        /// </summary>
        [RPC]
        public event MotionChangedEventHandler MotionChanged;

        /// <summary>
        /// Fires when the Altitude changed.
        /// </summary>
        [RPC]
        public event AltitudeChangedEventHandler AltitudeChanged;

        /// <summary>
        /// Fires when the Status changed.
        /// </summary>
        [RPC]
        public event StatusChangedEventHandler2 StatusChanged;

        private void Bricklet_StatusCallback(BrickletGPSV2 sender, bool hasFix, byte satellitesView)
        {
            GPSStatus2 status = new GPSStatus2(hasFix, satellitesView);
            // Fire event
            StatusChanged?.Invoke(status);
            // Fire device changed event
            FireDataGenerated(new GPSV2SensorData
            {
                Altitude = Altitude,
                Status = status,
                Coordinates = Coordinates,
                Motion = Motion
            });
        }

        private void Bricklet_MotionCallback(BrickletGPSV2 sender, long course, long speed)
        {
            MotionData motionData = new MotionData(course, speed);

            MotionChanged?.Invoke(motionData);

            FireDataGenerated(new GPSV2SensorData
            {
                Altitude = Altitude,
                Status = Status,
                Coordinates = Coordinates,
                Motion = motionData
            });
        }

        private void Bricklet_CoordinatesCallback(BrickletGPSV2 sender, long latitude, char ns, long longitude, char ew)
        {
            GPSCoordinates2 gpsCoordinates = new GPSCoordinates2(latitude, ns, longitude, ew);

            CoordinatesChanged?.Invoke(gpsCoordinates);

            FireDataGenerated(new GPSV2SensorData
            {
                Altitude = Altitude,
                Status = Status,
                Coordinates = gpsCoordinates,
                Motion = Motion
            });
        }

        private void Bricklet_AltitudeCallback(BrickletGPSV2 sender, int altitude, int geoidalSeparation)
        {
            AltitudeData altitudeData = new AltitudeData(altitude, geoidalSeparation);

            AltitudeChanged?.Invoke(altitudeData);

            FireDataGenerated(new GPSV2SensorData
            {
                Altitude = altitudeData,
                Status = Status,
                Coordinates = Coordinates,
                Motion = Motion
            });
        }

        #endregion
    }
}

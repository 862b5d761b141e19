/*
 * Wraps a Tinkerforge GPS bricklet as a device that can be read on demand and that pushes periodic
 * updates. The getters query the bricklet on every read and copy its out-values into small
 * serializable containers. OnStart attaches four bricklet callbacks and sets each callback period
 * to 100, and OnStop undoes both in reverse order. Each callback builds a value from its own
 * arguments, raises the matching RPC event, and then publishes a GPSSensorData snapshot through
 * FireDataGenerated. The other three parts of that snapshot are read fresh through the getters.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// This class takes the Coordinates object and return values in an easier readable way (only for this bricklet).
    /// </summary>
    public class GPSCoordinates
    {
        /// <summary>
        /// EPE
        /// </summary>
        public int Epe;

        /// <summary>
        /// Direction
        /// </summary>
        public char EW;

        /// <summary>
        /// HDOP
        /// </summary>
        public int Hdop;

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

        /// <summary>
        /// PDOP
        /// </summary>
        public int Pdop;

        /// <summary>
        /// VDOP
        /// </summary>
        public int Vdop;

        /// <summary>
        /// Leaves every field at its default: 0 for the numbers and '\0' for the two direction
        /// chars.
        /// </summary>
        public GPSCoordinates()
        {
        }

        /// <summary>
        /// The parameter order matches the out order of BrickletGPS.GetCoordinates and the
        /// coordinates callback (latitude, ns, longitude, ew, pdop, hdop, vdop, epe), not the order
        /// the fields are declared in. Keep the two in step when editing.
        /// </summary>
        public GPSCoordinates(long latitude, char ns, long longitude, char ew, int pdop, int hdop, int vdop, int epe)
        {
            this.Latitude = latitude;
            this.NS = ns;
            this.Longitude = longitude;
            this.EW = ew;
            this.Pdop = pdop;
            this.Hdop = hdop;
            this.Vdop = vdop;
            this.Epe = epe;
        }
    }

    /// <summary>
    /// This class represents the serializable GPS status.
    /// </summary>
    public class GPSStatus
    {
        /// <summary>
        /// Satelite informations
        /// 0 = No Fix / 2 = 2D Fix / 3 = 3D Fix
        /// </summary>
        public byte Fix;

        /// <summary>
        /// Filled from the third value that GetStatus or the status callback delivers.
        /// </summary>
        public byte SatellitesUsed;

        /// <summary>
        /// Number of satellites in view.
        /// </summary>
        public byte SatellitesView;

        public GPSStatus()
        {
        }

        /// <summary>
        /// The argument order is fix, in view, used, as the bricklet delivers them. The fields are
        /// declared in a different order, so positional calls must follow this signature.
        /// </summary>
        public GPSStatus(byte fix, byte satellitesView, byte satellitesUsed)
        {
            this.Fix = fix;
            this.SatellitesView = satellitesView;
            this.SatellitesUsed = satellitesUsed;
        }
    }

    /// <summary>
    /// Combined snapshot handed to FireDataGenerated. Each callback in GPS sets all four fields,
    /// one from its own arguments and three from fresh bricklet reads.
    /// </summary>
    public class GPSSensorData
    {
        public AltitudeData Altitude;
        public GPSCoordinates Coordinates;
        public MotionData Motion;
        public GPSStatus Status;

        public GPSSensorData()
        {
        }
    }

    /// <summary>
    /// Represents a Tinkerforge GPS bricklet.
    /// </summary>
    [Device("Tinkerforge.GPS")]
    public class GPS : TinkerforgeSensor<GPSSensorData, BrickletGPS>
    {

        /// <summary>
        /// Passes the registration data and container straight to the base sensor. The bricklet
        /// field used throughout comes from that base class.
        /// </summary>
        public GPS(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the Motion of the GPS bricklet.
        /// </summary>
        [RPC]
        public MotionData Motion
        {
            // No caching: every read is a new GetMotion round trip to the bricklet.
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
            // A new GetAltitude call on each read, wrapped in the shared AltitudeData container.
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
        public GPSCoordinates Coordinates
        {
            // Eight out-values are gathered in one GetCoordinates call, so all of them come from
            // the same reading.
            get
            {
                long latitude, longitude;
                char ns, ew;
                int pdop, hdop, vdop, epe;
                bricklet.GetCoordinates(out latitude, out ns, out longitude, out ew, out pdop, out hdop, out vdop, out epe);
                return new GPSCoordinates(latitude, ns, longitude, ew, pdop, hdop, vdop, epe);
            }
        }

        /// <summary>
        /// Gets the GPS Status.
        /// </summary>
        [RPC]
        public GPSStatus Status
        {
            // Each read calls GetStatus again; the raw fix byte is passed through unchanged.
            get
            {
                byte fix, satellitesView, satellitesUsed;
                bricklet.GetStatus(out fix, out satellitesView, out satellitesUsed);
                return new GPSStatus(fix, satellitesView, satellitesUsed);
            }
        }

        /// <summary>
        /// The base start runs first, then the handlers are attached, and only then are the periods
        /// set to 100. This way no periodic callback arrives before its handler is in place.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AltitudeCallback += Bricklet_AltitudeCallback;
            bricklet.CoordinatesCallback += Bricklet_CoordinatesCallback1;
            bricklet.MotionCallback += Bricklet_MotionCallback;
            bricklet.StatusCallback += Bricklet_StatusCallback;
            bricklet.SetAltitudeCallbackPeriod(100);
            bricklet.SetCoordinatesCallbackPeriod(100);
            bricklet.SetMotionCallbackPeriod(100);
            bricklet.SetStatusCallbackPeriod(100);
        }

        /// <summary>
        /// Reverse of OnStart: handlers are detached and the periods set to 0 before the base stop
        /// runs, so the bricklet stops sending values this device no longer listens to.
        /// </summary>
        protected override void OnStop()
        {
            bricklet.AltitudeCallback -= Bricklet_AltitudeCallback;
            bricklet.CoordinatesCallback -= Bricklet_CoordinatesCallback1;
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
        public event CoordinatesChangedEventHandler CoordinatesChanged;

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
        public event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Only the status part comes from the callback arguments. Building the snapshot calls the
        /// Altitude, Coordinates and Motion getters, which adds three bricklet queries per status
        /// update.
        /// </summary>
        private void Bricklet_StatusCallback(BrickletGPS sender, byte fix, byte satellitesView, byte satellitesUsed)
        {
            GPSStatus status = new GPSStatus(fix, satellitesView, satellitesUsed);
            // Fire event
            StatusChanged?.Invoke(status);
            // Fire device changed event
            FireDataGenerated(new GPSSensorData
            {
                Altitude = Altitude,
                Status = status,
                Coordinates = Coordinates,
                Motion = Motion
            });
        }

        /// <summary>
        /// The event receives the same MotionData instance that goes into the snapshot. A
        /// subscriber that changes it also changes the published data.
        /// </summary>
        private void Bricklet_MotionCallback(BrickletGPS sender, long course, long speed)
        {
            MotionData motionData = new MotionData(course, speed);

            MotionChanged?.Invoke(motionData);

            FireDataGenerated(new GPSSensorData
            {
                Altitude = Altitude,
                Status = Status,
                Coordinates = Coordinates,
                Motion = motionData
            });
        }

        /// <summary>
        /// The handler name ends in 1 and must match exactly in the += and -= lines of OnStart and
        /// OnStop; otherwise the handler stays attached after stop.
        /// </summary>
        private void Bricklet_CoordinatesCallback1(BrickletGPS sender, long latitude, char ns, long longitude, char ew, int pdop, int hdop, int vdop, int epe)
        {
            GPSCoordinates gpsCoordinates = new GPSCoordinates(latitude, ns, longitude, ew, pdop, hdop, vdop, epe);

            CoordinatesChanged?.Invoke(gpsCoordinates);

            FireDataGenerated(new GPSSensorData
            {
                Altitude = Altitude,
                Status = Status,
                Coordinates = gpsCoordinates,
                Motion = Motion
            });
        }

        /// <summary>
        /// As with the other callbacks, only Altitude comes from the arguments, and Status,
        /// Coordinates and Motion are queried from the bricklet at this moment.
        /// </summary>
        private void Bricklet_AltitudeCallback(BrickletGPS sender, int altitude, int geoidalSeparation)
        {
            AltitudeData altitudeData = new AltitudeData(altitude, geoidalSeparation);
            AltitudeChanged?.Invoke(altitudeData);
            FireDataGenerated(new GPSSensorData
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

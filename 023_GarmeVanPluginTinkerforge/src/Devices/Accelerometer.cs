using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;
using AccelerometerBricklet = Tinkerforge.BrickletAccelerometer;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class Vector3Short
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3Short" /> class.
        /// </summary>
        public Vector3Short()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3Short" /> class.
        /// </summary>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <param name="z">The z value.</param>
        public Vector3Short(short x, short y, short z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Gets or sets the X short value.
        /// </summary>
        public short X;

        /// <summary>
        /// Gets or sets the Y short value.
        /// </summary>
        public short Y;

        /// <summary>
        /// Gets or sets the Z short value.
        /// </summary>
        public short Z;
    }

    [Device("Tinkerforge.Accelerometer")]
    public class Accelerometer : TinkerforgeSensor<Vector3Short, AccelerometerBricklet>
    {
        public Accelerometer(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.Acceleration += this.Bricklet_Acceleration;
            bricklet.SetAccelerationCallbackPeriod(10);
        }

        protected override void OnStop()
        {
            bricklet.SetAccelerationCallbackPeriod(0);
            bricklet.Acceleration -= this.Bricklet_Acceleration;
            base.OnStop();
        }

        /// <summary>
		/// Gets the current acceleration.
		/// </summary>
		[RPC]
        public Vector3Short Acceleration
        {
            get
            {
                short x = 0, y = 0, z = 0;
                this.bricklet.GetAcceleration(out x, out y, out z);

                return new Vector3Short(x, y, z);
            }
        }

        [RPC]
        public event AccelerationEventHandler AccelerationChanged;

        /// <summary>
        /// Raises the <see cref="AccelerationChanged"/> event.
        /// </summary>
        private void Bricklet_Acceleration(AccelerometerBricklet sender, short x, short y, short z)
        {
            var data = new Vector3Short(x, y, z);
            this.FireDataGenerated(data);
            this.AccelerationChanged?.Invoke(data);
        }
    }
}

/*
 * Exposes the second-generation motion detector bricklet as a sensor. It uses the same true/false
 * data logic as MotionDetector, and adds indicator brightness and sensitivity settings. Motion
 * callbacks push true. Cycle-end callbacks push false only after a true reading, and only when a
 * fresh bricklet query reports no motion. Indicator, Sensivity and HasMotionDetected all go to the
 * bricklet on every access.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Holds the three indicator values as one object so that Indicator can be read and written in
    /// a single RPC property.
    /// </summary>
    public class MotionDetectorIndicator
    {
        public byte Bottom;
        public byte TopLeft;
        public byte TopRight;

        /// <summary>
        /// The parameter order (top left, top right, bottom) matches the order of the out values
        /// from GetIndicator and the arguments to SetIndicator. Swapping the arguments would move
        /// brightness values between the indicators.
        /// </summary>
        public MotionDetectorIndicator(byte topLeft, byte topRight, byte bottom)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            Bottom = bottom;
        }
    }

    [Device("Tinkerforge.MotionDetectorV2")]
    public class MotionDetectorV2 : TinkerforgeSensor<MotionDetectorSensorData, BrickletMotionDetectorV2>
    {
        public MotionDetectorV2(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
            
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.MotionDetectedCallback += Bricklet_MotionDetectedCallback;
            bricklet.DetectionCycleEndedCallback += Bricklet_DetectionCycleEndedCallback;
        }

        

        protected override void OnStop()
        {
            bricklet.MotionDetectedCallback -= Bricklet_MotionDetectedCallback;
            bricklet.DetectionCycleEndedCallback -= Bricklet_DetectionCycleEndedCallback;
            base.OnStop();
        }

        #region Properties

        [RPC]
        public MotionDetectorIndicator Indicator
        {
            get
            {
                // The bricklet returns the three values as out parameters, and they are wrapped in
                // a new object on each read.
                bricklet.GetIndicator(out var tl, out var tr, out var b);
                return new MotionDetectorIndicator(tl, tr, b);
            }

            // A null value throws NullReferenceException at value.TopLeft before the bricklet is
            // called.
            set => bricklet.SetIndicator(value.TopLeft, value.TopRight, value.Bottom);
        }

        [RPC]
        public byte Sensivity
        {
            get => bricklet.GetSensitivity();
            // The byte value is passed through without any range check of its own.
            set => bricklet.SetSensitivity(value);
        }

        [RPC]
        public bool HasMotionDetected
        {
            get => bricklet.GetMotionDetected() == 1;
        }

        #endregion

        #region Events
        /// <summary>
        /// This callback is triggered when a motion is detected.
        /// </summary>
        [RPC]
        public event MotionDetectedEventHandler? MotionDetected;

        /// <summary>
        /// This callback is triggered when a detection cycle ended and a new detection
        /// cycle starts.
        /// </summary>
        [RPC]
        public event DetectionCycleEndedEventHandler? DetectionCycleEnded;
        

        private void Bricklet_MotionDetectedCallback(BrickletMotionDetectorV2 sender)
        {
            MotionDetected?.Invoke();
            FireDataGenerated(new MotionDetectorSensorData { HasMotionDetected = true });
        }

        private void Bricklet_DetectionCycleEndedCallback(BrickletMotionDetectorV2 sender)
        {
            DetectionCycleEnded?.Invoke();
            // Example: motion pushes true, then at cycle end GetMotionDetected returns 0, so false
            // is pushed once. Further cycle ends see LastData false and push nothing. If
            // GetMotionDetected still returns 1, nothing is pushed, and a later cycle end can push
            // the false.
            if (LastData?.HasMotionDetected==true && HasMotionDetected == false)
            {
                FireDataGenerated(new MotionDetectorSensorData { HasMotionDetected = false });
            }
        }
        #endregion
    }
}

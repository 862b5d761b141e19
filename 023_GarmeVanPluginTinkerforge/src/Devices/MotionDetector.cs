/*
 * Exposes a motion detector bricklet as a sensor that turns the bricklet's callbacks into true and
 * false readings. A motion callback always pushes a true reading. A detection-cycle-ended callback
 * pushes false only when the last reading was true and a fresh bricklet query reports no motion.
 * HasMotionDetected queries the bricklet each time it is read.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class MotionDetectorSensorData
    {
        public bool HasMotionDetected;
    }

    [Device("Tinkerforge.MotionDetector")]
    public class MotionDetector : TinkerforgeSensor<MotionDetectorSensorData, BrickletMotionDetector>
    {
        public MotionDetector(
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
        public bool HasMotionDetected
        {
            // Only a raw value of 1 counts as motion; any other value gives false.
            get => bricklet.GetMotionDetected() == 1;
        }

        #endregion

        #region Events

        [RPC]
        public event MotionDetectedEventHandler? MotionDetected;

        [RPC]
        public event DetectionCycleEndedEventHandler? DetectionCycleEnded;

        private void Bricklet_MotionDetectedCallback(BrickletMotionDetector sender)
        {
            MotionDetected?.Invoke();
            FireDataGenerated(new MotionDetectorSensorData { HasMotionDetected = true });
        }

        private void Bricklet_DetectionCycleEndedCallback(BrickletMotionDetector sender)
        {
            DetectionCycleEnded?.Invoke();
            // Example: motion pushes true; the cycle ends and the bricklet returns 0, so false is
            // pushed. A later cycle end sees LastData false and pushes nothing. If nothing has
            // been pushed yet, LastData is null, the comparison is false, and nothing is pushed.
            if(LastData?.HasMotionDetected==true && HasMotionDetected == false)
            {
                FireDataGenerated(new MotionDetectorSensorData { HasMotionDetected = false });
            }
        }
        #endregion
    }
}

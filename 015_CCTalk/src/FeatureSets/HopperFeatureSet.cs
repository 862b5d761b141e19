/*
 * Dispenses coins from a hopper and polls its status to report changes and detect a dispense that
 * has stalled. DispenseCoins marks a dispense as running and stamps the time. Each poll reads the
 * status; a change in event counter or coins remaining restamps the time, and the dispense stays
 * running only while coins remain. A poll that finds the dispense running with no change for
 * longer than DispenseIdleTimeOut raises DispenseTimeout and calls emergency stop when the device
 * has that feature set.
 */
using System;
using CCTalk.Commands.Payout;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class HopperFeatureSet : FeatureSetBase, IEventPollFeatureSet
    {
        public TimeSpan DispenseIdleTimeOut = TimeSpan.FromSeconds(5);

        private byte lastEventCounter;
        private byte lastCoinsRemaining;
        private DateTime lastDispenseEventTime;
        private bool isDispensingCoins;

        private readonly object syncRoot = new object();

        public HopperFeatureSet(Device device) : base(device)
        {
        }

        public event HopperDispenseTimeoutEventHandler DispenseTimeout;

        public event HopperStatusUpdateEventHandler StatusUpdate;

        public bool DispenseCoins(byte numberOfCoins)
        {
            lastDispenseEventTime = DateTime.UtcNow;
            isDispensingCoins = true;

            // The key is the first three bytes of the serial number in BitConverter's machine byte
            // order; for example, bytes 56 34 12 00 become 56 34 12.
            var encryptionKey = BitConverter.GetBytes(Device.SerialNumber);
            Array.Resize(ref encryptionKey, 3);
            return DispenseHopperCoins.Execute(encryptionKey, numberOfCoins, Device);
        }

        public TimeSpan EventReadInterval => TimeSpan.FromMilliseconds(200);

        public void OnPollEvents()
        {
            ReadStatus();

            // Ensure that the hopper didn't dispense coins but stopped
            if (isDispensingCoins && DateTime.UtcNow - lastDispenseEventTime > DispenseIdleTimeOut)
            {
                // Fire the event to indicate a dispense timeout
                isDispensingCoins = false;
                DispenseTimeout?.Invoke(this);

                // Emergency stop the payout if necessary
                var emergencyStopCapable = Device.GetFeatureSet<EmergencyStopCapableFeatureSet>();
                emergencyStopCapable?.EmergencyStop();
            }
        }

        private void ReadStatus()
        {
            var status = RequestHopperStatus.Execute(Device);
            if (status == null) return;

            // Identical replies leave the timestamp alone, so a hopper that keeps reporting the
            // same status lets the idle timeout run out.
            if (lastEventCounter == status.EventCounter && lastCoinsRemaining == status.PayoutCoinsRemaining) return;

            lastEventCounter = status.EventCounter;
            lastCoinsRemaining = status.PayoutCoinsRemaining;
            lastDispenseEventTime = DateTime.UtcNow;
            isDispensingCoins = status.PayoutCoinsRemaining != 0;

            StatusUpdate?.Invoke(this, status.EventCounter, status.PayoutCoinsRemaining, status.CoinsPaid,
                status.CoinsUnpaid);
        }
    }
}

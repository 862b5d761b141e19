/*
 * Drives a remote switch bricklet. The SwitchSocketA, B and C methods each pass their own
 * parameter set to the matching bricklet switch call, and Repeats and SwitchingState are read from
 * the bricklet. OnStart hooks the switching-done callback and OnStop removes it. Each completion
 * raises SwitchingDone and emits a record with the current state and repeat count.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Both bytes are copied from the bricklet getters at the moment switching finishes; the
    /// callback itself carries neither.
    /// </summary>
    public class RemoteSwitchSensorData
    {
        public byte Repeats;
        public byte State;
    }

    [Device("Tinkerforge.RemoteSwitch")]
    public class RemoteSwitch : TinkerforgeSensor<RemoteSwitchSensorData, BrickletRemoteSwitch>
    {
        public RemoteSwitch(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.SwitchingDoneCallback += Bricklet_SwitchingDoneCallback;
        }

        protected override void OnStop()
        {
            bricklet.SwitchingDoneCallback -= Bricklet_SwitchingDoneCallback;
            base.OnStop();
        }

        [RPC]
        public byte Repeats
        {
            get => bricklet.GetRepeats();
            set => bricklet.SetRepeats(value);
        }

        [RPC]
        public byte SwitchingState => bricklet.GetSwitchingState();

        private void Bricklet_SwitchingDoneCallback(BrickletRemoteSwitch sender)
        {
            SwitchingDone?.Invoke();
            // The callback carries no data, so building this record costs two bricklet queries,
            // SwitchingState and Repeats.
            FireDataGenerated(new RemoteSwitchSensorData { State = SwitchingState, Repeats = Repeats });
        }

        [RPC]
        public void SwitchSocketA(byte houseCode, byte receiverCode, byte switchTo)
            => bricklet.SwitchSocketA(houseCode, receiverCode, switchTo);

        [RPC]
        public void SwitchSocketB(long address, byte unit, byte switchTo)
            => bricklet.SwitchSocketB(address, unit, switchTo);

        [RPC]
        public void SwitchSocketC(char systemCode, byte deviceCode, byte switchTo)
            => bricklet.SwitchSocketC(systemCode, deviceCode, switchTo);

        [RPC]
        public event SwitchingDoneEventHandler SwitchingDone;
    }
}

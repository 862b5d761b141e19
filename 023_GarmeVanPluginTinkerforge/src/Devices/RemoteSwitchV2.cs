/*
 * Wraps the V2 remote switch bricklet, which both sends switch commands and reports received
 * remote signals. OnStart hooks one callback for each remote status type A, B and C plus the
 * switching-done callback, and OnStop removes all four. Each status callback wraps its arguments
 * in the matching RemoteStatus object and raises the matching Triggered event. It then emits a
 * RemoteSwitchV2SensorData holding that status plus freshly queried copies of the other two and of
 * SwitchingState. The remote configuration setters read the current configuration before writing,
 * so changing one field keeps the other.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Plain snapshot of a type A status. The constructor takes switchTo before repeats, which
    /// differs from the order in which the fields are declared.
    /// </summary>
    public class RemoteStatusA
    {
        public byte HouseCode;
        public byte ReceiverCode;
        public int Repeats;
        public byte SwitchTo;

        public RemoteStatusA(byte houseCode, byte receiverCode, byte switchTo, int repeats)
        {
            HouseCode = houseCode;
            ReceiverCode = receiverCode;
            SwitchTo = switchTo;
            Repeats = repeats;
        }
    }

    /// <summary>
    /// Type B snapshot. The constructor order is address, unit, switchTo, dimValue, repeats, the
    /// same order as GetRemoteStatusB's outputs and the callback's arguments.
    /// </summary>
    public class RemoteStatusB
    {
        public long Address;
        public byte DimValue;
        public int Repeats;
        public byte SwitchTo;
        public byte Unit;

        public RemoteStatusB(long address, byte unit, byte switchTo, byte dimValue, int repeats)
        {
            Address = address;
            Unit = unit;
            SwitchTo = switchTo;
            DimValue = dimValue;
            Repeats = repeats;
        }
    }

    public class RemoteStatusC
    {
        public byte DeviceCode;
        public int Repeats;
        public byte SwitchTo;
        public char SystemCode;

        public RemoteStatusC(char systemCode, byte deviceCode, byte switchTo, int repeats)
        {
            SystemCode = systemCode;
            DeviceCode = deviceCode;
            SwitchTo = switchTo;
            Repeats = repeats;
        }
    }

    /// <summary>
    /// Each record carries all three statuses and State. SwitchingDone is true only on records from
    /// the switching-done callback and stays null on status-triggered ones, so consumers can tell
    /// the two sources apart.
    /// </summary>
    public class RemoteSwitchV2SensorData
    {
        public RemoteStatusA RemoteStatusA;
        public RemoteStatusB RemoteStatusB;
        public RemoteStatusC RemoteStatusC;
        public byte State;
        public bool? SwitchingDone;
    }

    [Device("Tinkerforge.RemoteSwitchV2")]
    public class RemoteSwitchV2 : TinkerforgeSensor<RemoteSwitchV2SensorData, BrickletRemoteSwitchV2>
    {
        public RemoteSwitchV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.RemoteStatusACallback += Bricklet_RemoteStatusACallback;
            bricklet.RemoteStatusBCallback += Bricklet_RemoteStatusBCallback;
            bricklet.RemoteStatusCCallback += Bricklet_RemoteStatusCCallback;
            bricklet.SwitchingDoneCallback += Bricklet_SwitchingDoneCallback;
        }

        protected override void OnStop()
        {
            bricklet.RemoteStatusACallback -= Bricklet_RemoteStatusACallback;
            bricklet.RemoteStatusBCallback -= Bricklet_RemoteStatusBCallback;
            bricklet.RemoteStatusCCallback -= Bricklet_RemoteStatusCCallback;
            bricklet.SwitchingDoneCallback -= Bricklet_SwitchingDoneCallback;

            base.OnStop();
        }

        /// <summary>
        /// Separate from MinuimumRepeats: this uses GetRepeats and SetRepeats, while
        /// MinuimumRepeats lives in the remote configuration.
        /// </summary>
        [RPC]
        public byte Repeats
        {
            get => bricklet.GetRepeats();
            set => bricklet.SetRepeats(value);
        }

        [RPC]
        public int MinuimumRepeats
        {
            get
            {
                // Only the second output is kept; the remote type and the third value are
                // discarded.
                bricklet.GetRemoteConfiguration(out byte _, out var repeats, out var _);
                return repeats;
            }
            // Reads RemoteType first, which costs one more configuration query. Writing 5
            // therefore keeps the current type and stores repeats 5, with the third argument fixed
            // to true.
            set => bricklet.SetRemoteConfiguration((byte)RemoteType, value, true);
        }

        [RPC]
        public char RemoteType
        {
            get
            {
                bricklet.GetRemoteConfiguration(out var remote_type, out var _, out var _);
                // The stored byte maps straight to a char; for example, 65 reads as 'A'.
                return (char)remote_type;
            }
            // Reads MinuimumRepeats first so the repeat setting is kept, and stores the char as a
            // byte; for example, 'A' is written as 65.
            set => bricklet.SetRemoteConfiguration((byte)value, MinuimumRepeats, true);
        }

        [RPC]
        public RemoteStatusA RemoteStatusA
        {
            get
            {
                // Each status property makes one query and returns a new object, so two reads give
                // two separate snapshots.
                bricklet.GetRemoteStatusA(out var houseCode, out var receiverCode, out var switchTo, out var repeats);
                return new RemoteStatusA(houseCode, receiverCode, switchTo, repeats);
            }
        }

        [RPC]
        public RemoteStatusB RemoteStatusB
        {
            get
            {
                bricklet.GetRemoteStatusB(out var address, out var unit, out var switchTo, out var dimValue, out var repeats);
                return new RemoteStatusB(address, unit, switchTo, dimValue, repeats);
            }
        }

        [RPC]
        public RemoteStatusC RemoteStatusC
        {
            get
            {
                bricklet.GetRemoteStatusC(out var systemCode, out var deviceCode, out var switchTo, out var repeats);
                return new RemoteStatusC(systemCode, deviceCode, switchTo, repeats);
            }
        }

        [RPC]
        public byte SwitchingState => bricklet.GetSwitchingState();

        private void Bricklet_SwitchingDoneCallback(BrickletRemoteSwitchV2 sender)
        {
            SwitchingDone?.Invoke();
            // Three status queries plus SwitchingState run here, so one completion makes four
            // bricklet queries before the record is fired.
            FireDataGenerated(new RemoteSwitchV2SensorData { SwitchingDone = true, State = SwitchingState, RemoteStatusA = RemoteStatusA, RemoteStatusB = RemoteStatusB, RemoteStatusC = RemoteStatusC });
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

        private void Bricklet_RemoteStatusACallback(BrickletRemoteSwitchV2 sender, byte houseCode, byte receiverCode, byte switchTo, int repeats)
        {
            var status = new RemoteStatusA(houseCode, receiverCode, switchTo, repeats);
            // The event receives the same status object that goes into the record, so a handler
            // that changes its public fields also changes the emitted record.
            RemoteTypeATriggered?.Invoke(status);
            FireDataGenerated(new RemoteSwitchV2SensorData { State = SwitchingState, RemoteStatusA = status, RemoteStatusB = RemoteStatusB, RemoteStatusC = RemoteStatusC });
        }

        private void Bricklet_RemoteStatusBCallback(BrickletRemoteSwitchV2 sender, long address, byte unit, byte switchTo, byte dimValue, int repeats)
        {
            var status = new RemoteStatusB(address, unit, switchTo, dimValue, repeats);
            RemoteTypeBTriggered?.Invoke(status);
            // Only RemoteStatusB comes from the callback; A, C and State are read from the
            // bricklet at this moment.
            FireDataGenerated(new RemoteSwitchV2SensorData { State = SwitchingState, RemoteStatusA = RemoteStatusA, RemoteStatusB = status, RemoteStatusC = RemoteStatusC });
        }

        private void Bricklet_RemoteStatusCCallback(BrickletRemoteSwitchV2 sender, char systemCode, byte deviceCode, byte switchTo, int repeats)
        {
            var status = new RemoteStatusC(systemCode, deviceCode, switchTo, repeats);
            RemoteTypeCTriggered?.Invoke(status);
            FireDataGenerated(new RemoteSwitchV2SensorData { State = SwitchingState, RemoteStatusA = RemoteStatusA, RemoteStatusB = RemoteStatusB, RemoteStatusC = status });
        }

        [RPC]
        public event RemoteTypeATriggeredEventHandler RemoteTypeATriggered;

        [RPC]
        public event RemoteTypeBTriggeredEventHandler RemoteTypeBTriggered;

        [RPC]
        public event RemoteTypeCTriggeredEventHandler RemoteTypeCTriggered;

        [RPC]
        public event SwitchingDoneEventHandler SwitchingDone;
    }
}

/*
 * Exposes an NFC bricklet with reader, peer-to-peer and card-emulation modes as a sensor. Each
 * mode's state-changed callback raises its own event and pushes a snapshot of all three states to
 * the sensor data stream. The other methods pass straight through to the bricklet. NFCTagId and
 * NFCState are the small result types used by the properties and the snapshots.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Tag type and raw id bytes. The parameterless constructor leaves TagID null and TagType 0.
    /// </summary>
    public class NFCTagId
    {
        public byte[] TagID;
        public byte TagType;

        public NFCTagId()
        {
        }
        public NFCTagId(byte tagType, byte[] tagID)
        {
            TagType = tagType;
            TagID = tagID;
        }
    }

    /// <summary>
    /// A mode's state byte and idle flag. The parameterless constructor gives State 0 and Idle
    /// false.
    /// </summary>
    public class NFCState
    {
        public bool Idle;

        public byte State;

        public NFCState()
        {
        }

        public NFCState(byte state, bool idle)
        {
            State = state;
            Idle = idle;
        }
    }

    /// <summary>
    /// Snapshot of all three mode states, pushed on every state change of any mode.
    /// </summary>
    public class NFCSensorData
    {
        public NFCState CardemuState;

        public NFCState P2PState;

        public NFCState ReaderState;
    }
    [Device("Tinkerforge.NFC")]
    public class NFC : TinkerforgeSensor<NFCSensorData, BrickletNFC>
    {
        public NFC(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.CardemuStateChangedCallback += Bricklet_CardemuStateChangedCallback;
            bricklet.P2PStateChangedCallback += Bricklet_P2PStateChangedCallback;
            bricklet.ReaderStateChangedCallback += Bricklet_ReaderStateChangedCallback;
        }

        protected override void OnStop()
        {
            bricklet.CardemuStateChangedCallback -= Bricklet_CardemuStateChangedCallback;
            bricklet.P2PStateChangedCallback -= Bricklet_P2PStateChangedCallback;
            bricklet.ReaderStateChangedCallback -= Bricklet_ReaderStateChangedCallback;
            base.OnStop();
        }

        #region Properties

        [RPC]
        public NFCTagId ReaderTagID
        {
            get
            {
                // The id array is used exactly as the bricklet returns it, without the trimming
                // that NFCRFID.TagID applies.
                bricklet.ReaderGetTagID(out var tagType, out var tagId);
                return new NFCTagId(tagType, tagId);
            }
        }

        [RPC]
        public NFCState ReaderState
        {
            get
            {
                bricklet.ReaderGetState(out var state, out var idle);
                return new NFCState(state, idle);
            }
        }

        [RPC]
        public NFCState P2PState
        {
            get
            {
                bricklet.P2PGetState(out var state, out var idle);
                return new NFCState(state, idle);
            }
        }

        [RPC]
        public NFCState CardemuState
        {
            get
            {
                bricklet.CardemuGetState(out var state, out var idle);
                return new NFCState(state, idle);
            }
        }

        /// <summary>
        /// These methods pass straight through with no checks or sequencing. Any ordering between a
        /// Request call and the matching Read call is left to the caller.
        /// </summary>
        [RPC]
        public void ReaderWritePage(
            int page,
            byte[] data)
        {
            bricklet.ReaderWritePage(page, data);
        }

        [RPC]
        public void ReaderWriteNDEF(byte[] ndef)
        {
            bricklet.ReaderWriteNDEF(ndef);
        }

        [RPC]
        public void ReaderRequestTagID()
        {
            bricklet.ReaderRequestTagID();
        }

        [RPC]
        public void ReaderRequestPage(
            int page,
            int length)
        {
            bricklet.ReaderRequestPage(page, length);
        }

        [RPC]
        public void ReaderRequestNDEF()
        {
            bricklet.ReaderRequestNDEF();
        }

        /// <summary>
        /// Returns whatever the bricklet gives back. Nothing here checks whether a page request was
        /// made first or has finished.
        /// </summary>
        [RPC]
        public byte[] ReaderReadPage()
        {
            return bricklet.ReaderReadPage();
        }

        [RPC]
        public byte[] ReaderReadNDEF()
        {
            return bricklet.ReaderReadNDEF();
        }

        /// <summary>
        /// The key bytes and key number go to the bricklet unchanged.
        /// </summary>
        [RPC]
        public void ReaderAuthenticateMifareClassicPage(
            int page,
            byte keyNumber,
            byte[] key)
        {
            bricklet.ReaderAuthenticateMifareClassicPage(page, keyNumber, key);
        }

        /// <summary>
        /// The peer-to-peer and card-emulation calls below are also plain pass-throughs.
        /// </summary>
        [RPC]
        public void P2PStartDiscovery()
        {
            bricklet.P2PStartDiscovery();
        }

        [RPC]
        public void P2PStartTransfer(byte transfer)
        {
            bricklet.P2PStartTransfer(transfer);
        }

        [RPC]
        public void P2PWriteNDEF(byte[] ndef)
        {
            bricklet.P2PWriteNDEF(ndef);
        }

        [RPC]
        public byte[] P2PReadNDEF()
        {
            return bricklet.P2PReadNDEF();
        }

        [RPC]
        public void CardemuWriteNDEF(byte[] ndef)
        {
            bricklet.CardemuWriteNDEF(ndef);
        }

        [RPC]
        public void CardemuStartTransfer(byte transfer)
        {
            bricklet.CardemuStartTransfer(transfer);
        }

        [RPC]
        public void CardemuStartDiscovery()
        {
            bricklet.CardemuStartDiscovery();
        }

        #endregion

        #region Events

        [RPC]
        public event ReaderStateChangedEventHandler? ReaderStateChanged;

        [RPC]
        public event P2PStateChangedChangedEventHandler? P2PStateChanged;

        [RPC]
        public event CardemuStateChangedChangedEventHandler? CardemuStateChanged;

        private void Bricklet_ReaderStateChangedCallback(BrickletNFC sender, byte state, bool idle)
        {

            // Only the changed mode uses the callback's values. The other two states are read from
            // the bricklet through their properties, so each state change costs two more bricklet
            // queries.
            var readerState = new NFCState(state, idle);
            ReaderStateChanged?.Invoke(readerState);
            // Example: a reader change to state 5, idle true, pushes ReaderState (5, true)
            // together with freshly queried CardemuState and P2PState.
            FireDataGenerated(new NFCSensorData { CardemuState = CardemuState, P2PState = P2PState, ReaderState = readerState });
        }
        private void Bricklet_P2PStateChangedCallback(BrickletNFC sender, byte state, bool idle)
        {
            var p2pState = new NFCState(state, idle);
            P2PStateChanged?.Invoke(p2pState);
            // Same pattern as the reader handler: the peer-to-peer state comes from the callback,
            // and the other two are queried from the bricklet.
            FireDataGenerated(new NFCSensorData { CardemuState = CardemuState, P2PState = p2pState, ReaderState = ReaderState });
        }

        private void Bricklet_CardemuStateChangedCallback(BrickletNFC sender, byte state, bool idle)
        {
            var cardemuState = new NFCState(state, idle);
            CardemuStateChanged?.Invoke(cardemuState);
            // The card-emulation state comes from the callback, and the reader and peer-to-peer
            // states are queried through their properties.
            FireDataGenerated(new NFCSensorData { CardemuState = cardemuState, P2PState = P2PState, ReaderState = ReaderState });
        }

        #endregion
    }
}

/*
 * Exposes the older NFC/RFID bricklet as a sensor. Its single state-changed callback raises
 * RenderStateChanged and pushes the new state together with a freshly read tag id. The Page, TagID
 * and NFCState properties query the bricklet on each read, and WritePage passes straight through.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    

    /// <summary>
    /// Sensor payload that pairs the state from the callback with the tag id read at that moment.
    /// </summary>
    public class NFCRFIDSensorData
    {
        public NFCState State;

        public NFCTagId TagId;
    }
    [Device("Tinkerforge.NFCRFID")]
    public class NFCRFID : TinkerforgeSensor<NFCRFIDSensorData, BrickletNFCRFID>
    {
        public NFCRFID(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.StateChangedCallback += Bricklet_StateChangedCallback;
        }

        protected override void OnStop()
        {
            bricklet.StateChangedCallback -= Bricklet_StateChangedCallback;
            base.OnStop();
        }

        #region Properties

        [RPC]
        public byte[] Page
        {
            get => bricklet.GetPage();
        }

        [RPC]
        public NFCTagId TagID
        {
            get
            {
                // The bricklet returns the id bytes along with a separate count of how many of
                // them are valid.
                bricklet.GetTagID(out var tagType, out var idLength, out var tagId);
                // Trims the array to idLength. For example, 7 bytes with idLength 4 leaves the
                // first 4. A longer idLength would pad with zeros, and Array.Resize replaces the
                // local array reference.
                System.Array.Resize(ref tagId, idLength);
                return new NFCTagId(tagType, tagId);
            }
        }

        [RPC]
        public NFCState NFCState
        {
            get
            {

                bricklet.GetState(out var state, out var idle);
                return new NFCState(state, idle);
            }
        }

        [RPC]
        public void WritePage(int page, byte[] data)
        {
            bricklet.WritePage(page, data);
        }

        #endregion

        #region Events

        [RPC]
        public event ReaderStateChangedEventHandler? RenderStateChanged;

        private void Bricklet_StateChangedCallback(BrickletNFCRFID sender, byte state, bool idle)
        {
            var renderState = new NFCState(state, idle);
            RenderStateChanged?.Invoke(renderState);
            // TagID is queried from the bricklet on every state change, whatever the state, so the
            // pushed id is whatever the bricklet reports at that moment.
            FireDataGenerated(new NFCRFIDSensorData { State = renderState, TagId = TagID});
        }
        #endregion
    }



}

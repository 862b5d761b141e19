/*
 * Sends configuration and tag commands to a device through Execute and turns its tag detected and
 * removed events into sensor data through listeners from Listen. The trigger mode, trigger output
 * format and the two three-slot custom format arrays are shared state, and every setter that
 * changes them calls CreatePickupListener to throw away the current listeners and build new ones
 * from that state. OnInitializeDevice applies the optional settings first and the trigger mode and
 * output format last. This way the final rebuild sees the complete configuration. RPC methods with
 * a tag number of zero send the plain command, and a non-zero tag number selects the ByTagNumber
 * variant of the command.
 */
using System;
using System.Collections.Concurrent;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using System.Threading;
using System.Text.RegularExpressions;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    [TeltemexDevice("XRange2")]
    [TeltemexProductCode("XRD[RW]2")]
    public class XRange2 : TeltemexSensor<XRange2Configuration, XRange2SensorData>
    {
        /// <summary>
        /// Values start at 1 and are stored by casting the byte given to SetTriggerMode. NoTriggers
        /// makes CreatePickupListener return with no listeners, and the other three decide whether
        /// the removed listener, the detected listener or both are registered.
        /// </summary>
        public enum TriggerMode
        {
            TriggerOnTagDetectedRemoved = 1,
            TriggerOnTagDetected,
            TriggerOnTagRemoved,
            NoTriggers,
        }

        /// <summary>
        /// Each value names one response that CreatePickupListener adds to a detected or removed
        /// command. None marks an empty slot and is skipped.
        /// </summary>
        public enum CustomTriggerOutputFormat
        {
            None = 1,
            UID,
            TagNumber,
            Label1,
            Label2,
            Label3,
        }

        /// <summary>
        /// Values 1 to 5 fill only the first response slot, UidTagNumberLabel1 and
        /// Label1Label2Label3 fill all three slots, and Custom uses the stored custom arrays. Any
        /// other value reaching CreatePickupListener throws ArgumentOutOfRangeException.
        /// </summary>
        public enum TriggerOutputFormat
        {
            UID = 1,
            TagNumber,
            Label1,
            Label2,
            Label3,
            UidTagNumberLabel1,
            Label1Label2Label3,
            Custom,
        }

        /// <summary>
        /// The pattern accepts exactly eight uppercase hex digits. For example, "00FF12AB" matches,
        /// but "00ff12ab" does not, because no IgnoreCase option is set, and a nine-character
        /// string also fails the anchored length.
        /// </summary>
        private static Regex passwordRegex = new Regex("^[A-F0-9]{8}$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Subscriptions returned by Listen. CreatePickupListener disposes and nulls both before
        /// building new ones, and each stays null while its event is not being listened for.
        /// </summary>
        private IDisposable removedTriggerListener;
        private IDisposable detectedTriggerListener;

        /// <summary>
        /// These hold the last mode and format sent to the device, and CreatePickupListener reads
        /// them. The initial values stay in effect only until OnInitializeDevice calls both
        /// setters.
        /// </summary>
        private TriggerOutputFormat triggerOutputFormat = TriggerOutputFormat.UID;
        private TriggerMode triggerMode = TriggerMode.TriggerOnTagDetectedRemoved;

        /// <summary>
        /// Has exactly three slots, so the index passed to SetCustomTriggerDetectedOutputFormat
        /// must be 0, 1 or 2. The slots are read only when the output format is Custom.
        /// </summary>
        private readonly CustomTriggerOutputFormat[] customTriggerDetectedOutputFormat = new CustomTriggerOutputFormat[]
        {
            CustomTriggerOutputFormat.TagNumber,
            CustomTriggerOutputFormat.Label1,
            CustomTriggerOutputFormat.Label2,
        };

        /// <summary>
        /// Has the same three-slot shape and rules as the detected array, but it is used for
        /// removed events and written by SetCustomTriggerRemovedOutputFormat.
        /// </summary>
        private readonly CustomTriggerOutputFormat[] customTriggerRemovedOutputFormat = new CustomTriggerOutputFormat[]
        {
            CustomTriggerOutputFormat.TagNumber,
            CustomTriggerOutputFormat.Label1,
            CustomTriggerOutputFormat.Label2,
        };

        public XRange2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Each optional setting is sent only when the configuration has a value for it. The
        /// commands go out one at a time in this order, so an exception from a later one, such as
        /// an invalid password, leaves the earlier settings already applied.
        /// </summary>
        protected override void OnInitializeDevice(XRange2Configuration config)
        {
            if (config.StatusLedBehaviour.HasValue)
            {
                this.SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
            }

            if (config.AntennaGainLevel.HasValue)
            {
                this.SetAntennaGainLevel(config.AntennaGainLevel.Value);
            }

            // Auto reload is turned off explicitly when no interval is configured, rather than
            // leaving whatever the device had before.
            if (config.AutoReloadTagDataInterval.HasValue)
            {
                this.SetAutoReloadTagDataInterval(config.AutoReloadTagDataInterval.Value);
            }
            else
            {
                this.DeactivateAutoReload();
            }

            if (config.InterferenceIndication.HasValue)
            {
                this.SetInterferenceIndication(config.InterferenceIndication.Value);
            }

            if (config.PowerLevelForGhostPickups.HasValue)
            {
                this.SetPowerLevelForGhostPickups(config.PowerLevelForGhostPickups.Value);
            }

            if (config.SuccessErrorOutput.HasValue)
            {
                this.SetSuccessErrorOutput(config.SuccessErrorOutput.Value);
            }

            if (config.Password != null)
            {
                this.SetPassword(config.Password);
            }

            // Only the first three entries are sent, because the device has three slots and the
            // local arrays have length three. Extra entries are ignored, and a shorter array
            // leaves the remaining slots unchanged.
            if (config.CustomTriggerDetectedOutputFormat != null)
            {
                for (byte i = 0; i < config.CustomTriggerDetectedOutputFormat.Length && i < 3; ++i)
                {
                    this.SetCustomTriggerDetectedOutputFormat(i, (byte)config.CustomTriggerDetectedOutputFormat[i]);
                }
            }

            if (config.CustomTriggerRemovedOutputFormat != null)
            {
                for (byte i = 0; i < config.CustomTriggerRemovedOutputFormat.Length && i < 3; ++i)
                {
                    this.SetCustomTriggerRemovedOutputFormat(i, (byte)config.CustomTriggerRemovedOutputFormat[i]);
                }
            }

            // Both of these are always sent, and each one rebuilds the listeners. The second
            // rebuild therefore reflects the configured mode, the output format and any custom
            // slots set above.
            SetTriggerMode((byte)config.TriggerMode);
            SetTriggerOutputFormat((byte)config.TriggerOutputFormat);
        }

        /// <summary>
        /// A tagNumber of 0 writes newTagNumber with the plain command. A non-zero tagNumber sends
        /// the ByTagNumber command, passing tagNumber first and then newTagNumber.
        /// </summary>
        [RPC]
        public void WriteTagNumber(ushort newTagNumber, ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.WriteTagNumber, newTagNumber);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.WriteTagNumberByTagNumber, tagNumber, newTagNumber);
            }
        }

        /// <summary>
        /// The ByTagNumber variant places the tag number between the label index and the text,
        /// which differs from the argument order of the plain command.
        /// </summary>
        [RPC]
        public void WriteLabel(byte label, string text, ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.WriteLabel, label, text);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.WriteLabelByTagNumber, label, tagNumber, text);
            }
        }

        /// <summary>
        /// This method, and the Lock, Unlock, EraseAll, EraseLabels, EraseTagNumber and Reload
        /// methods below, follow the same tagNumber rule: 0 selects the plain command and any other
        /// value selects the ByTagNumber command with that number as its only argument.
        /// </summary>
        [RPC]
        public void Format(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.Format);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.FormatByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void Lock(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.Lock);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.LockByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void Unlock(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.Unlock);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.UnlockByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void EraseAll(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseAll);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseAllByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void EraseLabels(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseLabels);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseLabelsByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void EraseTagNumber(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseTagNumber);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.EraseTagNumberByTagNumber, tagNumber);
            }
        }

        [RPC]
        public void SetPassword(string password)
        {
            // The check runs before anything is sent, so a malformed password reaches the device
            // in no form.
            if (!passwordRegex.IsMatch(password))
            {
                throw new ArgumentOutOfRangeException("Password must be 8 chars with A-F or 0-9.");
            }
            this.Execute<object>(XRange2DeviceCommands.SetPassword, password);
        }

        [RPC]
        public void DeactivateAutoReload()
        {
            this.Execute<byte>(XRange2DeviceCommands.DeactivateAutoReload);
        }

        [RPC]
        public void Reload(ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.ReloadData);
            }
            else
            {
                this.Execute<XRange2DeviceCommands.ErrorCapableResult>(XRange2DeviceCommands.ReloadDataByTagNumber, tagNumber);
            }
        }

        /// <summary>
        /// Returns null when Execute yields no data. Otherwise, it returns the Uid of the trigger
        /// data the response was parsed into.
        /// </summary>
        [RPC]
        public string RequestUid(ushort tagNumber = 0)
        {
            XRange2DeviceCommands.TriggerData data;

            if (tagNumber == 0)
            {
                data = this.Execute<XRange2DeviceCommands.TriggerData>(XRange2DeviceCommands.RequestUid);
            }
            else
            {
                data = this.Execute<XRange2DeviceCommands.TriggerData>(XRange2DeviceCommands.RequestUidByTagNumber, tagNumber);
            }
            if (data == null)
                return null;

            return data.Uid;
        }

        /// <summary>
        /// The null-conditional access returns null instead of throwing when no label data comes
        /// back.
        /// </summary>
        [RPC]
        public string RequestLabel(byte label, ushort tagNumber = 0)
        {
            if (tagNumber == 0)
            {
                return this.Execute<XRange2DeviceCommands.LabelData>(XRange2DeviceCommands.RequestLabel, label)?.Text;
            }

            return this.Execute<XRange2DeviceCommands.LabelData>(XRange2DeviceCommands.RequestLabelByTagNumber, label, tagNumber)?.Text;
        }

        /// <summary>
        /// Has no tag-number variant. The nullable return is null when Execute yields no trigger
        /// data.
        /// </summary>
        [RPC]
        public ushort? RequestTagNumber()
        {
            var data = this.Execute<XRange2DeviceCommands.TriggerData>(XRange2DeviceCommands.RequestTagNumber);
            return data?.Tag;
        }

        [RPC]
        public void SetStatusLedBehaviour(byte behavior)
        {
            this.Execute<byte>(XRange2DeviceCommands.SetStatusLedBehaviour, behavior);
        }

        [RPC]
        public void SetAntennaGainLevel(byte level)
        {
            this.Execute<byte>(XRange2DeviceCommands.SetAntennaGainLevel, level);
        }

        /// <summary>
        /// Both 0 and 100 switch auto reload off instead of sending an interval. For example,
        /// interval 50 is sent as is, while 100 sends DeactivateAutoReload and returns.
        /// </summary>
        [RPC]
        public void SetAutoReloadTagDataInterval(byte interval)
        {
            if (interval == 0 || interval == 100)
            {
                this.Execute<byte>(XRange2DeviceCommands.DeactivateAutoReload);
                return;
            }

            this.Execute<byte>(XRange2DeviceCommands.SetAutoReloadTagDataInterval, interval);
        }

        [RPC]
        public void SetInterferenceIndication(byte level)
        {
            this.Execute<byte>(XRange2DeviceCommands.SetInterferenceIndication, level);
        }

        [RPC]
        public void SetPowerLevelForGhostPickups(byte level)
        {
            this.Execute<byte>(XRange2DeviceCommands.SetPowerLevelForGhostPickups, level);
        }

        [RPC]
        public void SetSuccessErrorOutput(byte level)
        {
            this.Execute<object>(XRange2DeviceCommands.SetSuccessErrorOutput, level);
        }

        /// <summary>
        /// The device command is sent before the field is stored, and the listeners are rebuilt
        /// afterwards. The cast is unchecked, so a byte such as 7 is stored as an undefined mode.
        /// CreatePickupListener then builds commands, but it registers neither listener, because no
        /// mode comparison matches.
        /// </summary>
        [RPC]
        public void SetTriggerMode(byte mode)
        {
            this.Execute<byte>(XRange2DeviceCommands.SetTriggerMode, mode);
            this.triggerMode = (TriggerMode)mode;
            this.CreatePickupListener();
        }

        /// <summary>
        /// The format is stored unchecked. A byte outside 1 to 8 is sent and stored, and then it
        /// reaches the default branch of the switch in CreatePickupListener, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [RPC]
        public void SetTriggerOutputFormat(byte format)
        {
            this.Execute<object>(XRange2DeviceCommands.SetTriggerOutputFormat, format);
            this.triggerOutputFormat = (TriggerOutputFormat)format;
            this.CreatePickupListener();
        }

        [RPC]
        public void SetCustomTriggerDetectedOutputFormat(byte index, byte format)
        {
            // The slot number sent to the device is index plus 11, so detected slots 0, 1 and 2
            // become 11, 12 and 13. The removed setter below uses an offset of 14, giving 14, 15
            // and 16.
            this.Execute<object>(XRange2DeviceCommands.SetCustomTriggerOutputFormat, index + 11, format);
            customTriggerDetectedOutputFormat[index] = (CustomTriggerOutputFormat)format;

            // A rebuild is needed only under Custom, because the other formats never read the
            // stored arrays. A change made under another format takes effect when Custom is
            // selected later.
            if (triggerOutputFormat == TriggerOutputFormat.Custom)
            {
                this.CreatePickupListener();
            }
        }

        [RPC]
        public void SetCustomTriggerRemovedOutputFormat(byte index, byte format)
        {
            this.Execute<object>(XRange2DeviceCommands.SetCustomTriggerOutputFormat, index + 14, format);
            customTriggerRemovedOutputFormat[index] = (CustomTriggerOutputFormat)format;

            if (triggerOutputFormat == TriggerOutputFormat.Custom)
            {
                this.CreatePickupListener();
            }
        }

        /// <summary>
        /// Disposing both old subscriptions first keeps any earlier listener from receiving events
        /// alongside the new one. When the mode is NoTriggers, the method returns with both fields
        /// null.
        /// </summary>
        private void CreatePickupListener()
        {
            this.removedTriggerListener?.Dispose();
            this.removedTriggerListener = null;
            this.detectedTriggerListener?.Dispose();
            this.detectedTriggerListener = null;

            if (triggerMode == TriggerMode.NoTriggers)
            {
                return;
            }

            var removedCommand = new Command<XRange2DeviceCommands.TriggerData>().WithName("RemovedEvent");
            var detectedCommand = new Command<XRange2DeviceCommands.TriggerData>().WithName("DetectedEvent");

            // Each event gets three response slots that start as None, so a fixed format that
            // fills only slot 0 leaves the other two skipped.
            CustomTriggerOutputFormat[] removedCustomTriggerOutputFormats = new CustomTriggerOutputFormat[]
            {
                CustomTriggerOutputFormat.None,
                CustomTriggerOutputFormat.None,
                CustomTriggerOutputFormat.None,
            };

            CustomTriggerOutputFormat[] detectedCustomTriggerOutputFormats = new CustomTriggerOutputFormat[]
            {
                CustomTriggerOutputFormat.None,
                CustomTriggerOutputFormat.None,
                CustomTriggerOutputFormat.None,
            };

            // The output format is translated into per-slot response choices. For example,
            // UidTagNumberLabel1 gives both events the slots UID, TagNumber and Label1. As a
            // result, each command gets three responses, added in that order.
            switch (this.triggerOutputFormat)
            {
                case TriggerOutputFormat.UID:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.UID;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.UID;
                    break;
                case TriggerOutputFormat.TagNumber:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.TagNumber;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.TagNumber;
                    break;
                case TriggerOutputFormat.Label1:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label1;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label1;
                    break;
                case TriggerOutputFormat.Label2:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label2;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label2;
                    break;
                case TriggerOutputFormat.Label3:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label3;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label3;
                    break;
                case TriggerOutputFormat.UidTagNumberLabel1:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.UID;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.UID;

                    removedCustomTriggerOutputFormats[1] = CustomTriggerOutputFormat.TagNumber;
                    detectedCustomTriggerOutputFormats[1] = CustomTriggerOutputFormat.TagNumber;

                    removedCustomTriggerOutputFormats[2] = CustomTriggerOutputFormat.Label1;
                    detectedCustomTriggerOutputFormats[2] = CustomTriggerOutputFormat.Label1;
                    break;
                case TriggerOutputFormat.Label1Label2Label3:
                    removedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label1;
                    detectedCustomTriggerOutputFormats[0] = CustomTriggerOutputFormat.Label1;

                    removedCustomTriggerOutputFormats[1] = CustomTriggerOutputFormat.Label2;
                    detectedCustomTriggerOutputFormats[1] = CustomTriggerOutputFormat.Label2;

                    removedCustomTriggerOutputFormats[2] = CustomTriggerOutputFormat.Label3;
                    detectedCustomTriggerOutputFormats[2] = CustomTriggerOutputFormat.Label3;
                    break;
                case TriggerOutputFormat.Custom:
                    // Custom copies the stored slots into the local arrays, so a later setter call
                    // changes only the next rebuild and not the command already built.
                    Array.Copy(this.customTriggerDetectedOutputFormat, detectedCustomTriggerOutputFormats, 3);
                    Array.Copy(this.customTriggerRemovedOutputFormat, removedCustomTriggerOutputFormats, 3);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Every slot that is not None adds one response to the detected command. A stored
            // custom byte outside the enum, such as 9, falls to the default branch and throws
            // here.
            foreach (var outputFormat in detectedCustomTriggerOutputFormats)
            {
                switch (outputFormat)
                {
                    case CustomTriggerOutputFormat.None:
                        continue;
                    case CustomTriggerOutputFormat.UID:
                        detectedCommand.WithResponse(XRange2DeviceCommands.TagByUidDetectedResponse);
                        break;
                    case CustomTriggerOutputFormat.TagNumber:
                        detectedCommand.WithResponse(XRange2DeviceCommands.TagByTagNumberDetectedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label1:
                        detectedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel1DetectedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label2:
                        detectedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel2DetectedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label3:
                        detectedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel3DetectedResponse);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // This loop applies the same slot-to-response mapping to the removed command, using
            // the Removed response definitions.
            foreach (var outputFormat in removedCustomTriggerOutputFormats)
            {
                switch (outputFormat)
                {
                    case CustomTriggerOutputFormat.None:
                        continue;
                    case CustomTriggerOutputFormat.UID:
                        removedCommand.WithResponse(XRange2DeviceCommands.TagByUidRemovedResponse);
                        break;
                    case CustomTriggerOutputFormat.TagNumber:
                        removedCommand.WithResponse(XRange2DeviceCommands.TagByTagNumberRemovedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label1:
                        removedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel1RemovedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label2:
                        removedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel2RemovedResponse);
                        break;
                    case CustomTriggerOutputFormat.Label3:
                        removedCommand.WithResponse(XRange2DeviceCommands.TagByTextLabel3RemovedResponse);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The removed listener is registered only when at least one response was added and the
            // mode includes removal. Its data is converted with true as the second argument, while
            // the detected listener below passes false.
            if (removedCommand.Responses.Length > 0)
            {
                if (triggerMode == TriggerMode.TriggerOnTagRemoved ||
                triggerMode == TriggerMode.TriggerOnTagDetectedRemoved)
                {
                    this.removedTriggerListener = this.Listen<XRange2DeviceCommands.TriggerData>(removedCommand,
                        data => XRange2SensorData.From(data, true));
                }
            }

            if (detectedCommand.Responses.Length > 0)
            {
                if (triggerMode == TriggerMode.TriggerOnTagDetected ||
                    triggerMode == TriggerMode.TriggerOnTagDetectedRemoved)
                {
                    this.detectedTriggerListener = this.Listen<XRange2DeviceCommands.TriggerData>(detectedCommand,
                        data => XRange2SensorData.From(data, false));
                }
            }
        }

    }
}

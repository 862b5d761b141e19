/*
 * Represents one ccTalk device on a shared port and serves as its own command context. Identity
 * values are queried from the device on first read and cached under syncRoot. AddFeatureSets first
 * probes which checksum and encryption settings get replies, then lets the registered creators
 * attach feature sets. Start notifies those feature sets and, if any of them poll for events,
 * starts a background thread that polls them while holding the port lock. Stop ends that thread
 * and notifies the feature sets, and Dispose calls Stop once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CCTalk.Devices
{
    public class Device : ICommandContext, IDisposable
    {
        /// <summary>
        /// Holds attached feature sets. AddFeatureSet keeps at most one instance per requested
        /// type.
        /// </summary>
        private readonly List<IFeatureSet> components = new List<IFeatureSet>();

        private string buildCode;
        /// <summary>
        /// A null value means not yet detected. DetectFunctionalSettings clears it before each key
        /// it tries.
        /// </summary>
        private ChecksumType? checksumType;
        private CCTalk.Commands.CorePlus.RequestCommsRevision.Result commsRevision;
        private string equipmentCategory;
        private ManualResetEventSlim exitEvent;
        /// <summary>
        /// Stays null until the first detection, then caches the result so later calls send no
        /// probes.
        /// </summary>
        private bool? functionalSettingsDetected;
        /// <summary>
        /// A separate flag lets a null category be cached as well, so the query is sent at most
        /// once. The other lazy strings are queried again while their cached value is null.
        /// </summary>
        private bool hasRequestedEquipmentCategory;
        private bool isDisposed;
        private Thread listenEventThread;
        private string manufacturerId;
        private byte? optionFlag;
        private string productCode;
        private uint? serialNumber;
        private string softwareRevision;
        protected readonly object syncRoot = new object();

        public Device(LockableSerialPort port, bool? isEcho, byte address, int? encryptionKey)
        {
            Address = address;
            Port = port;
            IsEcho = isEcho;
            EncryptionKey = encryptionKey;
        }

        public string EquipmentCategory
        {
            get
            {
                lock (syncRoot)
                {
                    if (!hasRequestedEquipmentCategory)
                    {
                        hasRequestedEquipmentCategory = true;
                        // The command runs while syncRoot is held, so concurrent readers wait
                        // instead of sending duplicate queries.
                        equipmentCategory = CCTalk.Commands.Core.RequestEquipmentCategoryId.Execute(this);
                    }
                    return equipmentCategory;
                }
            }
        }

        public string BuildCode
        {
            get
            {
                lock (syncRoot)
                {
                    // This value is cached only when it is non-null; a null reply means the next
                    // read sends the query again.
                    if (buildCode == null)
                    {
                        buildCode = CCTalk.Commands.Core.RequestBuildCode.Execute(this);
                    }
                    return buildCode;
                }
            }
        }

        public string ManufacturerId
        {
            get
            {
                lock (syncRoot)
                {
                    if (manufacturerId == null)
                    {
                        manufacturerId = CCTalk.Commands.Core.RequestManufacturerId.Execute(this);
                    }
                    return manufacturerId;
                }
            }
        }

        public string ProductCode
        {
            get
            {
                lock (syncRoot)
                {
                    if (productCode == null)
                    {
                        productCode = CCTalk.Commands.Core.RequestProductCode.Execute(this);
                    }
                    return productCode;
                }
            }
        }

        public CCTalk.Commands.CorePlus.RequestCommsRevision.Result CommsRevision
        {
            get
            {
                lock (syncRoot)
                {
                    if (commsRevision == null)
                    {
                        commsRevision = CCTalk.Commands.CorePlus.RequestCommsRevision.Execute(this);
                    }
                    return commsRevision;
                }
            }
        }

        public uint SerialNumber
        {
            get
            {
                lock (syncRoot)
                {
                    if (!serialNumber.HasValue)
                    {
                        // Whatever value Execute returns is cached, since serialNumber then has a
                        // value.
                        serialNumber = CCTalk.Commands.CorePlus.RequestSerialNumber.Execute(this);
                    }
                    return serialNumber.Value;
                }
            }
        }

        public string SoftwareRevision
        {
            get
            {
                lock (syncRoot)
                {
                    if (softwareRevision == null)
                    {
                        softwareRevision = CCTalk.Commands.CorePlus.RequestSoftwareRevision.Execute(this);
                    }
                    return softwareRevision;
                }
            }
        }

        public byte Address { get; private set; }

        public LockableSerialPort Port { get; private set; }

        /// <summary>
        /// Detection lowers this to 100 ms for quick probes, and AddFeatureSets sets it back to
        /// 2000 ms.
        /// </summary>
        public virtual int ResponseStartTimeoutInMilliseconds { get; internal set; } = 2000;

        public bool? IsEcho { get; set; }

        public int? EncryptionKey { get; private set; }

        public ChecksumType ChecksumType
        {
            get
            {
                lock (syncRoot)
                {
                    if (!checksumType.HasValue)
                    {
                        // The detected value is cached, Unknown included, until
                        // DetectFunctionalSettings resets it.
                        checksumType = ChecksumHelper.DetectChecksumType(this);
                    }
                    return checksumType.Value;
                }
            }
        }

        public byte OptionFlags
        {
            get
            {
                lock (syncRoot)
                {
                    if (!optionFlag.HasValue)
                    {
                        optionFlag = CCTalk.Commands.Core.RequestOptionFlag.Execute(this);
                    }
                    return optionFlag.Value;
                }
            }
        }

        /// <summary>
        /// The flag is set under the lock but Stop runs outside it, so only the first call stops
        /// the device.
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                if (isDisposed)
                {
                    return;
                }
                isDisposed = true;
            }
            Stop();
        }

        public bool AddFeatureSets()
        {
            lock (syncRoot)
            {
                // If no key yields a known checksum, no feature sets are attached and this returns
                // false.
                if (!DetectFunctionalSettings(EncryptionKey))
                {
                    return false;
                }

                // Restores the normal timeout after the 100 ms probes and before the creators send
                // their own commands.
                ResponseStartTimeoutInMilliseconds = 2000;
                CCTalk.DeviceFeatureSetsCreators.DeviceFeatureSetsCreator.Instance.AddFeatureSets(this);
                return true;
            }
        }

        public bool DetectFunctionalSettings(int? encryptionKey)
        {
            lock (syncRoot)
            {
                if (functionalSettingsDetected.HasValue)
                {
                    return functionalSettingsDetected.Value;
                }
                // Setting false before probing means a failed detection is cached, so later calls
                // return false without probing again.
                functionalSettingsDetected = false; //assume there are none

                //force a detection of functional surround
                foreach (var key in encryptionKey == null ? new int?[] { null } : new[] { encryptionKey, null })
                {
                    checksumType = null; // reset checksum each time, we detect it based on the encryption key setting
                    // With key 1234 the loop tries 1234 and then null. If neither yields a known
                    // checksum, EncryptionKey ends as null.
                    EncryptionKey = key;

                    // try to auto detect the checksum type
                    ResponseStartTimeoutInMilliseconds = 100; // so long as the device is within 100ms is hopefully enough
                    // Reading the property runs checksum detection with the current key and
                    // timeout.
                    if (ChecksumType != ChecksumType.Unknown)
                    {
                        functionalSettingsDetected = true;
                        break;
                    }
                }
                return functionalSettingsDetected.Value;
            }
        }

        public void ResetDevice()
        {
            CCTalk.Commands.CorePlus.ResetDevice.Execute(this);
        }

        public void Start()
        {
            foreach (var component in components)
            {
                component.OnStart();
            }

            // The thread starts only if at least one feature set polls for events, so
            // ListenEventsThreadProc always has a non-empty array.
            if (components.OfType<IEventPollFeatureSet>().Any())
            {
                Listen();
            }
        }

        public void Stop()
        {
            bool isListening;
            lock (syncRoot)
            {
                isListening = listenEventThread != null;
            }
            if (isListening)
            {
                // Set wakes the thread's Wait, and Join waits for the current poll pass to end.
                // The event is disposed only after that, because a Wait on a disposed
                // ManualResetEventSlim throws ObjectDisposedException.
                exitEvent.Set();
                listenEventThread.Join();
                exitEvent.Dispose();
                listenEventThread = null;
                exitEvent = null;
            }
            // Feature sets get OnStop even when no listener thread was running.
            foreach (var component in components)
            {
                component.OnStop();
            }
        }

        protected void Listen()
        {
            lock (syncRoot)
            {
                // Once disposed, no new thread starts, and a second call while a thread exists
                // does nothing.
                if (isDisposed)
                {
                    return;
                }
                if (listenEventThread != null)
                {
                    return;
                }
                exitEvent = new ManualResetEventSlim(false);
                listenEventThread = new Thread(ListenEventsThreadProc);
                listenEventThread.Start();
            }
        }

        private void ListenEventsThreadProc()
        {
            var eventPollFeatureSets = components.OfType<IEventPollFeatureSet>().ToArray();
            // Every poll feature set is polled at the shortest interval among them. With intervals
            // of 200 and 500, all are polled after each 200 wait.
            var timespan = eventPollFeatureSets.OrderBy(c => c.EventReadInterval).FirstOrDefault().EventReadInterval;
            // Wait returns true once exitEvent is set, which ends the loop. A timeout returns
            // false and triggers a poll pass.
            while (!exitEvent.Wait(timespan))
            {
                // The port lock is held for the whole pass, so other commands on this port cannot
                // run between the polls.
                using (Port.Lock())
                {
                    foreach (IEventPollFeatureSet device in eventPollFeatureSets)
                    {
                        device.OnPollEvents();
                    }
                }
            }
        }

        public TFeatureSet GetFeatureSet<TFeatureSet>() where TFeatureSet : IFeatureSet
        {
            // Returns the first component assignable to the type, or the default (null) if there
            // is none.
            return components.OfType<TFeatureSet>().FirstOrDefault();
        }

        public TFeatureSet AddFeatureSet<TFeatureSet>() where TFeatureSet : IFeatureSet
        {
            var gameDevice = GetFeatureSet<TFeatureSet>();
            if (gameDevice != null)
            {
                return gameDevice;
            }

            // The feature set type needs a constructor that accepts this device; otherwise
            // Activator throws MissingMethodException.
            gameDevice = (TFeatureSet) Activator.CreateInstance(typeof (TFeatureSet), this);
            components.Add(gameDevice);
            return gameDevice;
        }

        public TFeatureSet[] GetFeatureSets<TFeatureSet>() where TFeatureSet : IFeatureSet
        {
            // Returns all components assignable to the type, so an interface can match several
            // feature sets.
            return components.OfType<TFeatureSet>().ToArray();
        }
    }
}

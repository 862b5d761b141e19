/*
 * Wraps one ccTalk peripheral as a host device and exposes its identity data and its capabilities
 * over JSON-RPC. OnStart asks the owning plugin to detect a device on a COM port taken from the
 * configuration, lets the library attach its feature sets, then wraps each one in a matching
 * RPC-facing feature set and calls two readiness hooks on the wrappers in order. OnStop disposes
 * those wrappers, which removes them from the message handler, and then stops the library device.
 * Both methods change the shared device and featureSets fields under one lock.
 */
using CCTalk.Commands.CorePlus;
using CCTalk.Devices;
using DryIoc;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Devices;
using GarmeVan.Plugin.CCTalk.FeatureSets;
using System;
using System.Linq;

namespace GarmeVan.Plugin.CCTalk
{
    /// <summary>
    /// The "ccTalk" type name here is the same string the constructor passes to FindByType to reach
    /// the owning plugin.
    /// </summary>
    [Device("ccTalk")]
    public class CCTalkDevice : DeviceBase<CCTalkDeviceConfig>
    {
        /// <summary>
        /// Null before OnStart and after OnStop; the RPC properties and functions read it directly.
        /// </summary>
        private Device device;
        /// <summary>
        /// Held by OnStart and OnStop so that starting and stopping cannot interleave on device and
        /// featureSets.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly IMessageHandler messageHandler;
        private readonly Plugin owner;
        /// <summary>
        /// Starts empty and is reset to empty on stop, so FeatureSets and GetFeatureSet return no
        /// entries rather than null while the device is stopped.
        /// </summary>
        private FeatureSetBase[] featureSets = Array.Empty<FeatureSetBase>();

        public CCTalkDevice(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
            IPlugins pluginManager = container.Resolve<IPlugins>();
            messageHandler = container.Resolve<IMessageHandler>();
            // First throws if no plugin is registered under "ccTalk", and the cast requires that
            // plugin to be this assembly's Plugin class.
            owner = (Plugin)pluginManager.FindByType("ccTalk").First();
        }

        protected override void OnStart()
        {
            lock (syncRoot)
            {
                // Only the first port from the helper is tried, and First throws if the helper
                // returns none.
                byte comPort = DeviceHelper.GetComPorts(DeviceConfig).First();
                // A null result from detection is turned into an exception, so the rest of OnStart
                // never runs without a device.
                device = owner.FindDevice(DeviceConfig, comPort) ?? throw new InvalidOperationException($"Unable to find fitting CCTalk device '{Name}' at COM{comPort}.");

                // The warning is logged only when nothing in the configuration fixes the port: no
                // COM port, no vendor id and no product id.
                if (!DeviceConfig.ComPort.HasValue && string.IsNullOrEmpty(DeviceConfig.VendorId) && string.IsNullOrEmpty(DeviceConfig.ProductId))
                {
                    Logger.Warn($"Device '{DeviceRegistrationData.Name}' ({DeviceRegistrationData.Type}) " +
                        $"will use the automatically detected COM port {comPort} on this system, because no COM port " +
                        $"was configured for this device.");
                }

                // Order matters: the library must add its feature sets before GenerateFeatureSets
                // queries them, and OnDeviceReady runs only once every wrapper exists and has
                // already had OnFeatureSetsReady.
                device.AddFeatureSets();
                GenerateFeatureSets();
                foreach (var featureSet in featureSets)
                {
                    featureSet.OnDeviceReady();
                }
            }
        }

        protected override void OnStop()
        {
            lock (syncRoot)
            {
                foreach (var featureSet in featureSets)
                {
                    featureSet.Dispose();
                }
                featureSets = Array.Empty<FeatureSetBase>();

                device?.Stop();
                device = null;
            }
        }
        
        #region RPC Properties

        /// <summary>
        /// Returns the live field; the FeatureSetBase array is handed out as IFeatureSet[] through
        /// array covariance.
        /// </summary>
        [RPC(CacheType = CacheType.IfNotNull)]
        public IFeatureSet[] FeatureSets
        {
            get
            {
                return featureSets;
            }
        }

        /// <summary>
        /// This property and the nine after it read identity and link data straight from the
        /// library device.
        /// </summary>
        [RPC(CacheType = CacheType.IfNotNull)]
        public string EquipmentCategory => device.EquipmentCategory;

        [RPC(CacheType = CacheType.IfNotNull)]
        public string BuildCode => device.BuildCode;

        [RPC(CacheType = CacheType.IfNotNull)]
        public string ManufacturerId => device.ManufacturerId;

        [RPC(CacheType = CacheType.IfNotNull)]
        public string ProductCode => device.ProductCode;

        [RPC(CacheType = CacheType.IfNotNull)]
        public RequestCommsRevision.Result CommsRevision => device.CommsRevision;

        [RPC(CacheType = CacheType.IfNotNull)]
        public uint SerialNumber => device.SerialNumber;

        [RPC(CacheType = CacheType.IfNotNull)]
        public string SoftwareRevision => device.SoftwareRevision;

        [RPC(CacheType = CacheType.IfNotNull)]
        public byte Address => device.Address;

        [RPC(CacheType = CacheType.IfNotNull)]
        public global::CCTalk.ChecksumType ChecksumType => device.ChecksumType;

        [RPC(CacheType = CacheType.IfNotNull)]
        public byte OptionFlags => device.OptionFlags;
        #endregion

        #region Functions
        /// <summary>
        /// Library feature sets with no matching wrapper come back null and are dropped.
        /// OnFeatureSetsReady is called only after the whole array has been assigned, so the full
        /// set is in place when each hook runs.
        /// </summary>
        private void GenerateFeatureSets()
        {
            featureSets = device.GetFeatureSets<global::CCTalk.IFeatureSet>()
                .Select(CreateFeatureSet).Where(f => f != null).ToArray();

            foreach (var featureSet in featureSets)
            {
                featureSet.OnFeatureSetsReady();
            }
        }

        /// <summary>
        /// Tries each library/wrapper pairing in the listed order and keeps the first non-null
        /// result, so each library feature set yields at most one wrapper. For example, an object
        /// matching both the inhibit and the money types becomes only an InhibitFeatureSet.
        /// </summary>
        private FeatureSetBase CreateFeatureSet(global::CCTalk.IFeatureSet internalFeatureSet)
             => MakeFeatureSet<global::CCTalk.FeatureSets.InhibitFeatureSet, FeatureSets.InhibitFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.MasterInhibitFeatureSet, FeatureSets.MasterInhibitFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.PinCapableFeatureSet, FeatureSets.PinCapableFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.MoneyFeatureSet, FeatureSets.MoneyFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.EmergencyStopCapableFeatureSet, FeatureSets.EmergencyStopCapableFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.EscrowFeatureSet, FeatureSets.EscrowFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.HopperFeatureSet, FeatureSets.HopperFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.SmartHopperFeatureSet, FeatureSets.SmartHopperFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.BillValidatorFeatureSet, FeatureSets.BillValidatorFeatureSet>(internalFeatureSet)
             ?? MakeFeatureSet<global::CCTalk.FeatureSets.CoinAcceptorFeatureSet, FeatureSets.CoinAcceptorFeatureSet>(internalFeatureSet);

        /// <summary>
        /// After the type test, the wrapper is built through reflection, so TFeatureSet needs a
        /// public constructor taking (IMessageHandler, CCTalkDevice, TInternalFeatureSet) in that
        /// order, or Activator throws MissingMethodException. Constructing the wrapper also
        /// registers it with the message handler through FeatureSetBase.
        /// </summary>
        private FeatureSetBase MakeFeatureSet<TInternalFeatureSet, TFeatureSet>(global::CCTalk.IFeatureSet internalFeatureSet)
            where TInternalFeatureSet : global::CCTalk.IFeatureSet
            where TFeatureSet : FeatureSets.FeatureSetBase<TInternalFeatureSet>
        {
            if (internalFeatureSet is TInternalFeatureSet typedInternalFeatureSet)
            {
                return (FeatureSetBase)Activator.CreateInstance(typeof(TFeatureSet), this.messageHandler, this, typedInternalFeatureSet);
            }

            return null;
        }
        #endregion
        #region RPC Functions

        /// <summary>
        /// Linear search over the current wrappers; returns null when the device is stopped or has
        /// no wrapper of that kind, and the first one when several match.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public IFeatureSet GetFeatureSet(FeatureSet featureSet)
            => FeatureSets.FirstOrDefault(f => f.FeatureSet == featureSet);

        /// <summary>
        /// StartListening and StopListening only toggle the library device; unlike OnStop they
        /// leave the wrappers registered.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public void StartListening() => device.Start();

        [RPC(CacheType = CacheType.Never)]
        public void StopListening() => device.Stop();

        [RPC(CacheType = CacheType.Never)]
        public void Reset() => device.ResetDevice();
        #endregion
    }
}

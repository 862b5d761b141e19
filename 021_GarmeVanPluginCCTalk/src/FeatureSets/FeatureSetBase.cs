/*
 * Base classes for the RPC-facing feature sets, in three levels. The first registers each instance
 * with the message handler as it is constructed, removes it in Dispose and records the feature set
 * kind. The second adds the typed library object. The third also builds a settings object for the
 * kind from the device configuration and hands it to the subclass.
 */
using CCTalk;
using CCTalk.Devices;
using JsonRPC;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public abstract class FeatureSetBase : IFeatureSet
    {
        protected readonly CCTalkDevice device;
        private readonly IMessageHandler messageHandler;

        protected FeatureSetBase(IMessageHandler messageHandler, CCTalkDevice device, FeatureSet featureSetType)
        {
            this.device = device;
            FeatureSet = featureSetType;
            this.messageHandler = messageHandler;

            // Registration happens in the base constructor, so the instance can be reached through
            // the message handler before any derived constructor body has run.
            messageHandler.RegisterInstance(this);
        }

        public void Dispose()
        {
            // Only removes the instance from the message handler; CCTalkDevice.OnStop calls this
            // for each wrapper before stopping the device.
            messageHandler.UnregisterInstance(this);
        }

        public FeatureSet FeatureSet { get; }

        /// <summary>
        /// No-op hooks for subclasses. CCTalkDevice calls OnFeatureSetsReady once every wrapper has
        /// been built, then OnDeviceReady on each wrapper.
        /// </summary>
        internal virtual void OnFeatureSetsReady()
        {
        }

        internal virtual void OnDeviceReady()
        {
        }
    }

    public abstract class FeatureSetBase<TFeatureSet> : FeatureSetBase
        where TFeatureSet : global::CCTalk.IFeatureSet
    {
        protected readonly TFeatureSet featureSet;

        protected FeatureSetBase(IMessageHandler messageHandler, CCTalkDevice device, FeatureSet featureSetType, TFeatureSet featureSet)
            : base(messageHandler, device, featureSetType)
        {
            this.featureSet = featureSet;
        }
    }

    public abstract class FeatureSetBase<TFeatureSet, TFeatureSetConfig> : FeatureSetBase<TFeatureSet>
        where TFeatureSet : global::CCTalk.IFeatureSet
        where TFeatureSetConfig : new()
    {
        protected readonly TFeatureSetConfig config;

        protected FeatureSetBase(IMessageHandler messageHandler, CCTalkDevice device, FeatureSet featureSetType, TFeatureSet featureSet)
            : base(messageHandler, device, featureSetType, featureSet)
        {
            // Matches on FeatureSet, which the base constructor has already set. The ?. covers a
            // null array, and FirstOrDefault takes the first entry when several share a kind.
            var configJson = device.DeviceConfig.FeatureSetConfigurations?
                .FirstOrDefault(f => f.FeatureSet == FeatureSet);
            if (configJson?.Config != null)
            {
                // ToObject fills a TFeatureSetConfig from the JSON; otherwise a default instance
                // from new() is used, so config is never null here.
                config = configJson.Config.ToObject<TFeatureSetConfig>();
            }
            else
            {
                config = new TFeatureSetConfig();
            }
            // This is a call from the constructor, so the override runs before the derived class's
            // constructor body and anything that body assigns is not yet set.
            OnLoadConfig(config);
        }

        protected abstract void OnLoadConfig(TFeatureSetConfig config);
    }
}

/*
 * Reports two settings of the current firewall profile as WMI-style properties. A COM firewall
 * manager is created lazily from a ProgID on first use and reused, and each property read queries
 * the current profile live through the INetFwMgr interface.
 */
using System;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using FireWallTlb;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;

namespace Dralevio.Longinus.Client.WmiExtension
{
    public class k_FireWallWmiExtension : k_WmiExtensionBase
    {
        private readonly ILogger _logger;
        private object _firewallManager;

        public k_FireWallWmiExtension(ILogger logger)
        {
            Requires.NotNull(logger, ResourceCache.GetString(-1711584744));

            _logger = logger;
        }

        private object GetFirewallManager()
        {
            // Created once per instance and cached; if the ProgID is not registered,
            // GetTypeFromProgID returns null and CreateInstance throws, which propagates out of
            // GetValue.
            if (_firewallManager == null)
            {
                var lk_FwMgrType = Type.GetTypeFromProgID(ResourceCache.GetString(-1711584463));
                _firewallManager = Activator.CreateInstance(lk_FwMgrType);
            }
            return _firewallManager;
        }

        private bool IsFirewallEnabled()
        {
            var ak_Profile = (INetFwMgr) GetFirewallManager();
            // Reads the profile in effect at call time, so the value follows any change made since
            // the last read.
            return ak_Profile.LocalPolicy.CurrentProfile.FirewallEnabled;
        }

        private bool AreExceptionsNotAllowed()
        {
            var ak_Profile = (INetFwMgr) GetFirewallManager();
            return ak_Profile.LocalPolicy.CurrentProfile.ExceptionsNotAllowed;
        }

        protected override object GetValue(int instanceNr, string propName)
        {
            // Only two lowercased names are recognised; any other is logged and raised as an
            // exception.
            var ak_PropName = propName.ToLower();

            if (ak_PropName == ResourceCache.GetString(-1711584291))
                return IsFirewallEnabled();

            if (ak_PropName == ResourceCache.GetString(-1711584313))
                return AreExceptionsNotAllowed();

            _logger.Debug(ResourceCache.GetString(-1711584520), propName, Query);
            throw new Exception(ResourceCache.GetString(-1711584579) + propName);
        }
    }
}

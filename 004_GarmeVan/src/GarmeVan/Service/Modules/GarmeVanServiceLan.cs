/*
 * Controls Windows network adapters through WMI (System.Management). Each public async method
 * wraps a synchronous private worker in Task.Run, so the WMI work and any exception it throws
 * surface on the returned task. Every worker opens a ManagementClass, finds one adapter instance
 * through FindFirstAdapter with a predicate, then reads properties or invokes WMI methods on that
 * instance. CheckReturnCode maps method return codes by member name onto SuccessReturnCodes and
 * throws on anything it cannot treat as success or plain failure. The only state kept between
 * calls is the injected logger.
 */
using System;
using System.Linq;
using System.Management;
using System.Text;

using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;


namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceLan : IGarmeVanServiceLan
    {
        private readonly IGarmeVanServiceLogger _logger;

        public GarmeVanServiceLan(IGarmeVanServiceLogger logger)
        {
            // The logger is stored without a null check, so a null logger fails at the first Info
            // call of a worker that logs.
            _logger = logger;
        }

        public System.Threading.Tasks.Task<StaticIPSettings> GetStaticIPSettingsAsync(string networkId)
        {
            // A missing adapter or a failed property cast inside the worker faults the returned
            // task rather than throwing at this call.
            return System.Threading.Tasks.Task.Run(() => GetStaticIPSettings(networkId));
        }

        public System.Threading.Tasks.Task<SuccessReturnCodes> EnableDHCPAsync(string networkId)
        {
            return System.Threading.Tasks.Task.Run(() => EnableDHCP(networkId));
        }

        public System.Threading.Tasks.Task<SuccessReturnCodes> EnableStaticIPAsync(string networkId, StaticIPSettings staticIPSettings)
        {
            return System.Threading.Tasks.Task.Run(() => EnableStaticIP(networkId, staticIPSettings));
        }

        public System.Threading.Tasks.Task EnableAsync(string networkId)
        {
            // Enable, Disable and Restart all go through SetAdapterState and differ only in the
            // NetworkAction flags. These tasks carry no result, so failure shows only as a faulted
            // task.
            return System.Threading.Tasks.Task.Run(() => SetAdapterState(networkId, NetworkAction.Enable));
        }

        public System.Threading.Tasks.Task DisableAsync(string networkId)
        {
            return System.Threading.Tasks.Task.Run(() => SetAdapterState(networkId, NetworkAction.Disable));
        }

        public System.Threading.Tasks.Task RestartAsync(string networkId)
        {
            return System.Threading.Tasks.Task.Run(() => SetAdapterState(networkId, NetworkAction.Restart));
        }

        /// <summary>
        /// Applies the Disable bit before the Enable bit, skipping any step the adapter's current
        /// state makes unnecessary. It throws if the adapter is not found or a WMI call returns
        /// nonzero.
        /// </summary>
        private void SetAdapterState(string networkId, NetworkAction action)
        {
            using (var nwAdapterConfigClass = new ManagementClass(NameLookup.ik(-1735651714)))
            {
                // This lookup matches on the setting property alone and does not filter on a
                // boolean flag as FindEnabledAdapter does. It can therefore find an adapter in
                // either state, which the enable branch below needs.
                var adapter = FindAdapterBySettingId(nwAdapterConfigClass, networkId);
                _logger.Info(string.Format(NameLookup.ik(-1735651773), action, networkId), NameLookup.ik(-1735654949));
                // The direct bool cast assumes the property is present; a null value throws here
                // before any change is made.
                var isEnabled = (bool)adapter[NameLookup.ik(-1735651405)];
                // The bit test makes Restart (3) pass both branches. For an enabled adapter,
                // Restart disables it here and then re-enables it below. Plain Enable on an
                // enabled adapter invokes nothing.
                if (isEnabled && (action & NetworkAction.Disable) == NetworkAction.Disable)
                {
                    var disableReturnCode = adapter.Invoke<EnableDisableReturnCodes>(NameLookup.ik(-1735651454));
                    if (disableReturnCode != 0)
                    {
                        // Only a zero (Success) return is accepted; any other code aborts before
                        // the enable step runs.
                        throw new Exception(string.Format(NameLookup.ik(-1735651436), networkId, disableReturnCode));
                    }

                    // Without this reset, Restart would skip the enable branch and leave the
                    // adapter disabled.
                    isEnabled = false;
                }

                if (!isEnabled && (action & NetworkAction.Enable) == NetworkAction.Enable)
                {
                    var enableReturnCode = adapter.Invoke<EnableDisableReturnCodes>(NameLookup.ik(-1735651365));
                    if (enableReturnCode != 0)
                    {
                        throw new Exception(string.Format(NameLookup.ik(-1735651538), networkId, enableReturnCode));
                    }
                }

                // This completion entry is written only when neither invoke threw.
                _logger.Info(string.Format(NameLookup.ik(-1735651562), action, networkId), NameLookup.ik(-1735654949));
            }
        }

        /// <summary>
        /// Reads four string-array properties from the first matching instance. A null property
        /// becomes an empty array, so callers never see null arrays in the result.
        /// </summary>
        private StaticIPSettings GetStaticIPSettings(string networkId)
        {
            using (var managementClass = new ManagementClass(NameLookup.ik(-1735651520)))
            {
                var managementObject = FindEnabledAdapter(managementClass, networkId);
                return new StaticIPSettings
                {
                    DomainNameSystems = (string[])managementObject[NameLookup.ik(-1735653192)] ?? Array.Empty<string>(),
                    Gateways = (string[])managementObject[NameLookup.ik(-1735653219)] ?? Array.Empty<string>(),
                    IpAddresses = (string[])managementObject[NameLookup.ik(-1735653146)] ?? Array.Empty<string>(),
                    SubnetMasks = (string[])managementObject[NameLookup.ik(-1735653130)] ?? Array.Empty<string>()
                };
            }
        }

        /// <summary>
        /// Runs two WMI calls on the matching instance: a parameterless one, then one that sets a
        /// property to null. The result is True if either call reports success.
        /// </summary>
        private SuccessReturnCodes EnableDHCP(string networkId)
        {
            _logger.Info(NameLookup.ik(-1735653177) + networkId + NameLookup.ik(-1735653339), NameLookup.ik(-1735654949));
            using (var managementClass = new ManagementClass(NameLookup.ik(-1735651520)))
            {
                var managementObject = FindEnabledAdapter(managementClass, networkId);
                // Success or reboot-required yields true and plain failure yields false. Any other
                // code throws, so the second call is skipped.
                var succeeded = CheckReturnCode(NameLookup.ik(-1735653316), managementObject.Invoke<EnableDHCPReturnCodes>(NameLookup.ik(-1735653316)));
                var methodParameters = managementObject.GetMethodParameters(NameLookup.ik(-1735653365));
                // Null is passed explicitly for this parameter instead of an empty array.
                methodParameters[NameLookup.ik(-1735653192)] = null;
                // The new call is the left operand of the ||, so it always runs even when the
                // first call already succeeded.
                succeeded = CheckReturnCode(NameLookup.ik(-1735653365), managementObject.Invoke<SetDNSServerSearchOrderReturnCodes>(NameLookup.ik(-1735653365), methodParameters)) || succeeded;
                return !succeeded ? SuccessReturnCodes.False : SuccessReturnCodes.True;
            }
        }

        private SuccessReturnCodes EnableStaticIP(string networkId, StaticIPSettings staticIPSettings)
        {
            // A null staticIPSettings object throws NullReferenceException here, before the
            // argument checks.
            if (staticIPSettings.IpAddresses == null || staticIPSettings.IpAddresses.Length == 0)
            {
                throw new ArgumentException(NameLookup.ik(-1735653267), NameLookup.ik(-1735653284));
            }

            if (staticIPSettings.SubnetMasks == null || staticIPSettings.SubnetMasks.Length == 0)
            {
                throw new ArgumentException(NameLookup.ik(-1735652950), NameLookup.ik(-1735652968));
            }

            // The log text gets one line each for the adapter, the addresses and the masks.
            // Gateway and DNS lines are added only when those lists are non-empty.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(NameLookup.ik(-1735652890) + networkId + NameLookup.ik(-1735652897));
            stringBuilder.AppendLine(NameLookup.ik(-1735652911) + string.Join(NameLookup.ik(-1735653060), staticIPSettings.IpAddresses));
            stringBuilder.AppendLine(NameLookup.ik(-1735653069) + string.Join(NameLookup.ik(-1735653060), staticIPSettings.SubnetMasks));
            // The gateway and DNS lists are optional: null and empty are treated the same in this
            // log and in the WMI parameters below.
            if (staticIPSettings.Gateways != null && staticIPSettings.Gateways.Length != 0)
            {
                stringBuilder.AppendLine(NameLookup.ik(-1735653090) + string.Join(NameLookup.ik(-1735653060), staticIPSettings.Gateways));
            }

            if (staticIPSettings.DomainNameSystems != null && staticIPSettings.DomainNameSystems.Length != 0)
            {
                stringBuilder.AppendLine(NameLookup.ik(-1735653012) + string.Join(NameLookup.ik(-1735653060), staticIPSettings.DomainNameSystems));
            }

            _logger.Info(stringBuilder.ToString(), NameLookup.ik(-1735654949));
            using (var managementClass = new ManagementClass(NameLookup.ik(-1735651520)))
            {
                var managementObject = FindEnabledAdapter(managementClass, networkId);
                var methodParameters = managementObject.GetMethodParameters(NameLookup.ik(-1735653007));
                // Both arrays are passed as given. Their lengths are not compared here, so any
                // pairing rule is left to the WMI method.
                methodParameters[NameLookup.ik(-1735653146)] = staticIPSettings.IpAddresses;
                methodParameters[NameLookup.ik(-1735653026)] = staticIPSettings.SubnetMasks;
                var succeeded = CheckReturnCode(NameLookup.ik(-1735653007), managementObject.Invoke<EnableStaticReturnCodes>(NameLookup.ik(-1735653007), methodParameters));
                var gatewayParameters = managementObject.GetMethodParameters(NameLookup.ik(-1735652691));
                gatewayParameters[NameLookup.ik(-1735653219)] = (staticIPSettings.Gateways == null || staticIPSettings.Gateways.Length == 0) ? staticIPSettings.IpAddresses : staticIPSettings.Gateways;
                succeeded = CheckReturnCode(NameLookup.ik(-1735652691), managementObject.Invoke<SetGatewaysReturnCodes>(NameLookup.ik(-1735652691), gatewayParameters)) || succeeded;
                var dnsParameters = managementObject.GetMethodParameters(NameLookup.ik(-1735653365));
                // An empty or missing DNS list becomes null, the same value EnableDHCP sends for
                // this parameter.
                dnsParameters[NameLookup.ik(-1735653192)] = (staticIPSettings.DomainNameSystems != null && staticIPSettings.DomainNameSystems.Length != 0) ? staticIPSettings.DomainNameSystems : null;
                // All three calls always run because each invoke sits left of ||. A True result
                // means at least one of them succeeded, not all of them.
                succeeded = (CheckReturnCode(NameLookup.ik(-1735653365), managementObject.Invoke<SetDNSServerSearchOrderReturnCodes>(NameLookup.ik(-1735653365), dnsParameters)) || succeeded);
                return succeeded ? SuccessReturnCodes.True : SuccessReturnCodes.False;
            }
        }

        /// <summary>
        /// Maps a method-specific return code onto SuccessReturnCodes by its enum member name. It
        /// returns true for True or SuccessfulCompletionRebootRequired and false for False, and it
        /// throws otherwise.
        /// </summary>
        private bool CheckReturnCode<TReturnCode>(string functionName, TReturnCode returnCode) where TReturnCode : struct, Enum
        {
            // The match is by name, so a code converts only if SuccessReturnCodes has a member
            // with the same name. A value with no name in its own enum prints as digits, which
            // TryParse also accepts as a numeric value.
            if (!Enum.TryParse<SuccessReturnCodes>(returnCode.ToString(), out var successReturnCodes))
            {
                throw new Exception(string.Format(NameLookup.ik(-1735652677), functionName, returnCode));
            }

            switch (successReturnCodes)
            {
                case SuccessReturnCodes.True:
                case SuccessReturnCodes.SuccessfulCompletionRebootRequired:
                    // Only successes are logged. Unlike the workers, this call passes null as the
                    // logger's second argument.
                    _logger.Info(NameLookup.ik(-1735652625) + functionName + NameLookup.ik(-1735652640), null);
                    return true;
                case SuccessReturnCodes.False:
                    return false;
                default:
                    // Parsed values other than the three handled members end up here, so codes
                    // without a success or failure meaning abort the whole operation.
                    throw new Exception(string.Format(NameLookup.ik(-1735652677), functionName, returnCode));
            }
        }

        /// <summary>
        /// Matches an instance whose boolean property is true and whose name property equals
        /// networkId, using ordinal, case-sensitive string equality. It throws when nothing
        /// matches, so callers never receive null.
        /// </summary>
        private static ManagementObject FindEnabledAdapter(ManagementClass nwAdapterConfigClass, string networkId)
        {
            var managementObject = FindFirstAdapter(nwAdapterConfigClass, t => IsEnabledAdapterNamed(t, networkId));
            if (managementObject == null)
            {
                throw new Exception(NameLookup.ik(-1735652829) + networkId + NameLookup.ik(-1735652857));
            }

            return managementObject;
        }

        /// <summary>
        /// Same contract as FindEnabledAdapter but matches on a single string property, regardless
        /// of any boolean flag.
        /// </summary>
        private static ManagementObject FindAdapterBySettingId(ManagementClass nwAdapterConfigClass, string networkId)
        {
            var managementObject = FindFirstAdapter(nwAdapterConfigClass, t => HasSettingId(t, networkId));
            if (managementObject == null)
            {
                throw new Exception(NameLookup.ik(-1735652829) + networkId + NameLookup.ik(-1735652857));
            }

            return managementObject;
        }

        /// <summary>
        /// Returns the first instance the predicate accepts, or null. The returned object is left
        /// undisposed and belongs to the caller. Every rejected instance is disposed as the scan
        /// moves on.
        /// </summary>
        private static ManagementObject FindFirstAdapter(ManagementClass nwAdapterConfigClass, Func<ManagementObject, bool> predicate)
        {
            using (var instances = nwAdapterConfigClass.GetInstances())
            {
                // OfType skips any enumerated item that is not a ManagementObject instead of
                // failing a cast.
                foreach (var item in instances.OfType<ManagementObject>())
                {
                    bool matches;
                    try
                    {
                        matches = predicate(item);
                    }
                    catch
                    {
                        // A predicate that throws, for example on a null boolean property, still
                        // releases the current instance before the exception propagates.
                        item.Dispose();
                        throw;
                    }

                    if (matches)
                    {
                        // Returning from inside the using disposes the collection but not the
                        // matched item.
                        return item;
                    }

                    item.Dispose();
                }
            }

            return null;
        }

        internal static bool IsEnabledAdapterNamed(ManagementObject managementObject, string networkId)
        {
            // The bool cast comes first and throws if that property is null. The string cast
            // tolerates null, which equals networkId only when networkId is also null.
            return (bool)managementObject[NameLookup.ik(-1735652844)] && (string)managementObject[NameLookup.ik(-1735652764)] == networkId;
        }

        internal static bool HasSettingId(ManagementObject managementObject, string networkId)
        {
            return (string)managementObject[NameLookup.ik(-1735652748)] == networkId;
        }

        /// <summary>
        /// Used as a bit set by SetAdapterState, which tests each bit separately.
        /// </summary>
        [Flags]
        private enum NetworkAction
        {
            None = 0,
            Enable = 1,
            Disable = 2,
            /// <summary>
            /// Restart is Enable | Disable, which drives both branches of SetAdapterState in order:
            /// disable first, then enable.
            /// </summary>
            Restart = 3
        }

        private enum EnableDHCPReturnCodes
        {
            SuccessfulCompletionNoRebootRequired = 0,
            SuccessfulCompletionRebootRequired = 1,
            MethodNotSupportedOnThisPlatform = 64,
            UnknownFailure = 65,
            InvalidSubnetMask = 66,
            ErrorProcessingInstance = 67,
            InvalidInputParameter = 68,
            MoreThanFiveGatewaysSpecified = 69,
            InvalidIPAddress = 70,
            InvalidGatewayIPAddress = 71,
            ErrorAccessingRegistry = 72,
            InvalidDomainName = 73,
            InvalidHostName = 74,
            NoPrimarySecondaryWINSServerDefined = 75,
            InvalidFile = 76,
            InvalidSystemPath = 77,
            FileCopyFailed = 78,
            InvalidSecurityParameter = 79,
            UnableToConfigureTCPIPService = 80,
            UnableToConfigureDHCPService = 81,
            UnableToRenewDHCPLease = 82,
            UnableToReleaseDHCPLease = 83,
            IPNotEnabledOnAdapter = 84,
            IPXNotEnabledOnAdapter = 85,
            FrameNetworkNumberBoundsError = 86,
            InvalidFrameType = 87,
            InvalidNetworkNumber = 88,
            DuplicateNetworkNumber = 89,
            ParameterOutOfBounds = 90,
            AccessDenied = 91,
            OutOfMemory = 92,
            AlreadyExists = 93,
            PathFileOrObjectNotFound = 94,
            UnableToNotifyService = 95,
            UnableToNotifyDNSService = 96,
            InterfaceNotConfigurable = 97,
            NotAllDHCPLeasesCouldBeReleasedRenewed = 98,
            DHCPNotEnabledOnAdapter = 100
        }

        /// <summary>
        /// Only zero is named. SetAdapterState treats every other value as failure and throws with
        /// the raw code.
        /// </summary>
        private enum EnableDisableReturnCodes
        {
            Success = 0
        }

        /// <summary>
        /// The uint base type is needed to hold the large WriteLockNotEnabled value below.
        /// </summary>
        private enum EnableStaticReturnCodes : uint
        {
            SuccessfulCompletionNoRebootRequired = 0,
            SuccessfulCompletionRebootRequired = 1,
            MethodNotSupportedOnThisPlatform = 64,
            UnknownFailure = 65,
            InvalidSubnetMask = 66,
            ErrorProcessingInstance = 67,
            InvalidInputParameter = 68,
            MoreThanFiveGatewaysSpecified = 69,
            InvalidIPAddress = 70,
            InvalidGatewayIPAddress = 71,
            ErrorAccessingRegistry = 72,
            InvalidDomainName = 73,
            InvalidHostName = 74,
            NoPrimarySecondaryWINSServerDefined = 75,
            InvalidFile = 76,
            InvalidSystemPath = 77,
            FileCopyFailed = 78,
            InvalidSecurityParameter = 79,
            UnableToConfigureTCPIPService = 80,
            UnableToConfigureDHCPService = 81,
            UnableToRenewDHCPLease = 82,
            UnableToReleaseDHCPLease = 83,
            IPNotEnabledOnAdapter = 84,
            IPXNotEnabledOnAdapter = 85,
            FrameNetworkNumberBoundsError = 86,
            InvalidFrameType = 87,
            InvalidNetworkNumber = 88,
            DuplicateNetworkNumber = 89,
            ParameterOutOfBounds = 90,
            AccessDenied = 91,
            OutOfMemory = 92,
            AlreadyExists = 93,
            PathFileOrObjectNotFound = 94,
            UnableToNotifyService = 95,
            UnableToNotifyDNSService = 96,
            InterfaceNotConfigurable = 97,
            NotAllDHCPLeasesCouldBeReleasedRenewed = 98,
            DHCPNotEnabledOnAdapter = 100,
            WriteLockNotEnabled = 2147786788u
        }

        private enum SetDNSServerSearchOrderReturnCodes
        {
            SuccessfulCompletionNoRebootRequired = 0,
            SuccessfulCompletionRebootRequired = 1,
            MethodNotSupportedOnThisPlatform = 64,
            UnknownFailure = 65,
            InvalidSubnetMask = 66,
            ErrorProcessingInstance = 67,
            InvalidInputParameter = 68,
            MoreThanFiveGatewaysSpecified = 69,
            InvalidIPAddress = 70,
            InvalidGatewayIPAddress = 71,
            ErrorAccessingRegistry = 72,
            InvalidDomainName = 73,
            InvalidHostName = 74,
            NoPrimarySecondaryWINSServerDefined = 75,
            InvalidFile = 76,
            InvalidSystemPath = 77,
            FileCopyFailed = 78,
            InvalidSecurityParameter = 79,
            UnableToConfigureTCPIPService = 80,
            UnableToConfigureDHCPService = 81,
            UnableToRenewDHCPLease = 82,
            UnableToReleaseDHCPLease = 83,
            IPNotEnabledOnAdapter = 84,
            IPXNotEnabledOnAdapter = 85,
            FrameNetworkNumberBoundsError = 86,
            InvalidFrameType = 87,
            InvalidNetworkNumber = 88,
            DuplicateNetworkNumber = 89,
            ParameterOutOfBounds = 90,
            AccessDenied = 91,
            OutOfMemory = 92,
            AlreadyExists = 93,
            PathFileOrObjectNotFound = 94,
            UnableToNotifyService = 95,
            UnableToNotifyDNSService = 96,
            InterfaceNotConfigurable = 97,
            NotAllDHCPLeasesCouldBeReleasedRenewed = 98,
            DHCPNotEnabledOnAdapter = 100
        }

        private enum SetGatewaysReturnCodes
        {
            SuccessfulCompletionNoRebootRequired = 0,
            SuccessfulCompletionRebootRequired = 1,
            MethodNotSupportedOnThisPlatform = 64,
            /// <summary>
            /// This name shares the value 64 with the line above, so a returned 64 is one value
            /// whichever name ToString prints.
            /// </summary>
            MethodNotSupportedWhenNICInDHCPMode = 64,
            UnknownFailure = 65,
            InvalidSubnetMask = 66,
            ErrorProcessingInstance = 67,
            InvalidInputParameter = 68,
            MoreThanFiveGatewaysSpecified = 69,
            InvalidIPAddress = 70,
            InvalidGatewayIPAddress = 71,
            ErrorAccessingRegistry = 72,
            InvalidDomainName = 73,
            InvalidHostName = 74,
            NoPrimarySecondaryWINSServerDefined = 75,
            InvalidFile = 76,
            InvalidSystemPath = 77,
            FileCopyFailed = 78,
            InvalidSecurityParameter = 79,
            UnableToConfigureTCPIPService = 80,
            UnableToConfigureDHCPService = 81,
            UnableToRenewDHCPLease = 82,
            UnableToReleaseDHCPLease = 83,
            IPNotEnabledOnAdapter = 84,
            IPXNotEnabledOnAdapter = 85,
            FrameNetworkNumberBoundsError = 86,
            InvalidFrameType = 87,
            InvalidNetworkNumber = 88,
            DuplicateNetworkNumber = 89,
            ParameterOutOfBounds = 90,
            AccessDenied = 91,
            OutOfMemory = 92,
            AlreadyExists = 93,
            PathFileOrObjectNotFound = 94,
            UnableToNotifyService = 95,
            UnableToNotifyDNSService = 96,
            InterfaceNotConfigurable = 97,
            NotAllDHCPLeasesCouldBeReleasedRenewed = 98,
            DHCPNotEnabledOnAdapter = 100
        }
    }
}

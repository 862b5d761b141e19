/*
 * Service-side runtime control. It offers a keep-alive mode that watches a process by id with ping
 * timeout, grace period and restart delay, all in seconds, and a one-shot launch returning a uint.
 * It also holds the run mode and automatic shell start settings, running and clean-exit reports
 * with a crash check, and a forced cache-clear flag with a change event.
 */
using JsonRPC;
using GarmeVan.Common.Configuration;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.runtime")]
    public interface IGarmeVanServiceRuntime
    {
        /// <summary>
        /// processId is an int here, unlike the uint ids of IGarmeVanServiceProcesses.
        /// </summary>
        [RPC]
        void StartKeepAliveMode(int processId, long pingTimeOutInSeconds, long pingGracePeriodInSeconds, long restartDelayInSeconds);

        [RPC]
        void StopKeepAliveMode();

        [RPC]
        uint RunGarmeVanOnce();

        [RPC]
        GarmeVanRunMode RunMode { get; set; }

        [RPC]
        bool AllowAutomaticShellStart { get; set; }

        [RPC(IgnoreDuplex = true)]
        void ReportRuntimeIsRunning();

        [RPC]
        void ReportRuntimeHasExitedSuccessfully();

        [RPC]
        void CheckGarmeVanHasCrashedAbnormally();

        [RPC]
        bool NeedForcedCacheClear { get; set; }

        [RPC]
        event NeedForcedCacheClearStateChangedEventHandler NeedForcedCacheClearStateChanged;
    }
}

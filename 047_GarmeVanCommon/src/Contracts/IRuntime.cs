/*
 * Declares the main runtime contract exposed over JsonRPC under the name "garmeVan". It covers
 * state flags, exit, restart, reset and logoff commands, lifecycle and cache-clear events, startup
 * progress, configuration access and remote script execution. The two enum attributes add
 * ExitTarget and ExitType to the generated JavaScript proxy, so script callers can use the same
 * values as .NET callers. Every event here passes no data except StartupProgressChanged, so
 * handlers read the state properties after being notified.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.User;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts
{
    [RPC("garmeVan")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(ExitTarget))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(ExitType))]
    public interface IRuntime
    {
        [RPCAttribute(CacheType = CacheType.Proxy)]
        bool IsBeta { get; }

        /// <summary>
        /// IsDebug and IsExiting are the only flags in this interface marked CacheType.Dynamic; the
        /// other cached members use CacheType.Proxy.
        /// </summary>
        [RPCAttribute(CacheType = CacheType.Dynamic)]
        bool IsDebug { get; }

        [RPCAttribute(CacheType = CacheType.Proxy)]
        bool IsEmergencyMode { get; }

        [RPCAttribute(CacheType = CacheType.Proxy)]
        EmergencyMode CurrentEmergencyMode { get; set; }

        [RPCAttribute(CacheType = CacheType.Proxy)]
        bool IsGarmeVanUser { get; }

        [RPCAttribute(CacheType = CacheType.Dynamic)]
        bool IsExiting { get; }

        [RPC]
        void Exit(ExitSettings settings = null);

        [RPC]
        void Restart(string reason = null);

        [RPC]
        void Reset();

        [RPC]
        void LogoffUser(bool resetAutoStartSettings = false, string reason = null);

        [RPC]
        void ClearClipboard();

        [RPC]
        event GarmeVanExitingEventHandler Exiting;

        [RPC]
        event GarmeVanBeforeExitEventHandler BeforeExit;

        [RPC]
        event GarmeVanStartedEventHandler Started;

        [RPC]
        event AssociationRequestEventHandler AssociationRequest;

        /// <summary>
        /// Unlike its neighbours, this method carries no RPC attribute.
        /// </summary>
        void ReportFinishedStartup();

        [RPC]
        void FireAssociationRequest(AssociationVerb verb, string argument);

        [RPC]
        bool IsStarted { get; }

        [RPC(CacheType = CacheType.Proxy)]
        JObject Config { get; }

        [RPC(CacheType = CacheType.Proxy)]
        ConfigurationDescription ConfigInfo { get; }

        /// <summary>
        /// Progress is a float that can be set outright or raised through IncreaseStartupProgress;
        /// StartupProgressChanged carries the same float type.
        /// </summary>
        [RPC(IgnoreDuplex = true)]
        float StartupProgress { get; set; }

        [RPC(IgnoreDuplex = true)]
        void IncreaseStartupProgress(float value);

        [RPC]
        bool IsFirstRuntimeStart { get; }

        [RPC]
        event StartupProgressChangedEventHandler StartupProgressChanged;

        [RPC]
        event GarmeVanCacheClearEventHandler CacheClearStarted;

        [RPC]
        event GarmeVanCacheClearEventHandler CacheClearFinished;

        [RPC]
        Task CreateProcessDump();

        [RPC]
        void Throw(string message = null);

        [RPC]
        void Terminate();

        [RPC]
        void StoreCrashDumpDirectory(string crashDumpFolderPath);

        [RPC(CacheType = CacheType.Proxy)]
        UserInfo CurrentUser { get; }

        /// <summary>
        /// Both script methods return Task&lt;object&gt;, so callers must cast the untyped result;
        /// args is params, so extra arguments can be listed inline.
        /// </summary>
        [RPC]
        Task <object> ExecuteRemoteScriptFunctionAsync(string scriptUrl, string functionName, params object[] args);

        [RPC]
        Task<object> ExecuteRemoteScriptAsync(string scriptUrl, params object[] args);
    }
}

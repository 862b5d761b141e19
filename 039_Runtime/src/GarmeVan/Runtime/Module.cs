/*
 * Starts and stops the runtime process. A DryIoc container is filled with service proxies that
 * share pipe message clients, and with feature modules that can also be served over a named-pipe
 * JSON-RPC message server. Run then calls a fixed sequence: ping monitoring, registrations,
 * message clients, logger, lockdown, configuration, server connection with license watcher,
 * message server start, and finally runtime creation and its script. Many steps depend on earlier
 * ones through shared fields (logger, config, the message clients), so the order of calls in Run
 * matters. Dispose revokes the lockdown and disposes what start-up created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using DryIoc;
using JsonRPC;
using JsonRPC.Messages.Server;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.MiniDump;
using GarmeVan.Common.User;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.PathResolver;
using GarmeVan.Modules.Contracts.Prerequisites;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Localization;
using GarmeVan.Modules.Logger;
using GarmeVan.Modules.SiteRemote;
using GarmeVan.Runtime.Emergency;
using GarmeVan.SiteRemote;
using GarmeVan.Watchdog;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using RpcError = JsonRPC.Messages.Client.Error;
using LogLevel = GarmeVan.Common.Contracts.Logger.LogLevel;

namespace GarmeVan.Runtime
{
    /// <summary>
    /// Runtime module.
    /// </summary>
    public sealed partial class Module : IDisposable
    {
        /// <summary>
        /// Virtual key code of the shift key
        /// </summary>
        private const int VirtualKeyShift = 0x10;

        /// <summary>
        /// DI Container
        /// </summary>
        private readonly Container container;

        /// <summary>
        /// MessageServer
        /// </summary>
        private readonly MessageServer messageServer;

        /// <summary>
        /// GarmeVan Configuration
        /// </summary>
        private GarmeVanConfig config;

        /// <summary>Message client for ServiceRuntime</summary>
        private MessageClient messageClientRuntimeService;

        /// <summary>
        /// Message client for ServiceFacade
        /// </summary>
        private MessageClient messageClientFacadeService;

        /// <summary>
        /// Runtime Dispatcher, use on STA actions only
        /// </summary>
        private Dispatcher dispatcherRuntime;

        /// <summary>Logger</summary>
        private ILogger logger;

        /// <summary>
        /// License watcher
        /// </summary>
        private LicenseWatcher licenseWatcher;

        /// <summary>
        /// Runtime Script
        /// </summary>
        private RuntimeScript runtimeScript;

        /// <summary>
        /// SiteRemote Job Handler
        /// </summary>
        private SiteRemoteJobHandler siteRemoteJobHandler;

        /// <summary>
        /// Creates a new instance of <see cref="GarmeVan.Runtime.Module"/>
        /// </summary>
        public Module()
        {
            // Allows registering disposable transients without an exception, and keeps the stack
            // trace of the container's disposal so a later resolve on the disposed container can
            // report where it was disposed.
            container = new Container(rules => rules.WithoutThrowOnRegisteringDisposableTransient().WithCaptureContainerDisposeStackTrace());
            // The server listens on the runtime pipe address but is only started at the end of
            // SetupLockdown, after the runtime, lockdown and localization instances are registered
            // on its handler.
            messageServer = NetPipeServer.MessageServer(Constants.RuntimeServerAddress);
            // This is a static DryIoc setting that applies to all scopes. With the wait limit at
            // uint.MaxValue ticks, a resolve that waits for another thread to finish creating a
            // scoped service effectively never times out.
            Scope.WaitForScopedServiceIsCreatedTimeoutTicks = uint.MaxValue;
        }

        /// <summary>
        /// Disposes the Runtime module
        /// </summary>
        public void Dispose()
        {
            // Shutdown order: the lockdown is revoked first (outside emergency mode, matching Run,
            // which only applies it then). Next come the SiteRemote job handler and the license
            // watcher, either of which may still be null if start-up never reached it. The
            // container and all its singletons go last.
            try
            {
                if (!EmergencyModeHelper.IsEmergencyMode)
                {
                    ControlLockdown(false);
                }

                siteRemoteJobHandler?.Dispose();
                licenseWatcher?.Dispose();

                try
                {
                    // Guards against disposing the container twice. A failure while disposing it
                    // is swallowed here, apart from breaking into an attached debugger, so it does
                    // not reach the outer catch and its process exit.
                    if (!container.IsDisposed)
                    {
                        container.Dispose();
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    // The logger may be null or may itself fail here; the empty catch keeps that
                    // from preventing the exit below.
                    logger.ShouldNotHappen($"Error during exit of runtime. {exception}", nameof(Module));
                }
                catch
                {
                }

                // Any other shutdown failure ends the process with exit code -3 instead of
                // returning to the caller.
                System.Environment.Exit(-3);
            }
        }

        /// <summary>
        /// Runs the Runtime Module
        /// </summary>
        /// <returns></returns>
        public async Task Run()
        {
            // Remove internal stack traces in production
            JsonRPC.ExceptionSerializers.RPCExceptionSerializer.RedactInternalStackTraces = !RegistryAccess.IsBeta;
            // The order is required. The Ponger captures the calling thread's dispatcher first.
            // All registrations happen before anything is resolved. The message clients must exist
            // before SetupLogger hands the runtime client to the logger. The logger must exist
            // before every later step that logs.
            SetupPonger();
            PrepareServices();
            SetupMessageClients();
            SetupLogger();
            // RPC errors are only logged when the registry enables RPC logging; slow requests are
            // always reported.
            if (RegistryAccess.ShouldLogRPC)
                MessageHandler.GlobalError += LogRpcError;
            MessageHandler.GlobalRequestTakesTooLong += LogRequestTakesTooLong;
            ReportRuntimeIsRunning();

            logger.Verbose(nameof(SetupLocalization));
            SetupLocalization();

            logger.Verbose(nameof(ControlLockdown));
            // The lockdown is applied before the configuration is loaded; Dispose revokes it
            // again.
            ControlLockdown(true);

            logger.Verbose(nameof(ControlAccess));
            ControlAccess();
            LogStartupInfo();

            logger.Verbose(nameof(LoadConfig));
            // A false result leaves config null, which CreateRuntime later turns into a reboot
            // unless in emergency mode. The mini dump handler is installed either way, after
            // loading, so it can read the config flag.
            bool success = LoadConfig();
            SetupMiniDump();
            if (success)
            {
                ((Localization)container.Resolve<ILocalization>()).ApplyGarmeVanConfiguration(config);
                // Resolving the path resolver here only creates the singleton early; the returned
                // instance is not kept.
                container.Resolve<IPathResolver>();
                CreateAreas();
            }

            // Started without awaiting, so the security update runs while the server connection is
            // attempted; its result is awaited in CheckSecuritySettingsResult.
            var securitySettingsTask = UpdateSecuritySettings();
            logger.Verbose(nameof(ConnectToServerAndStartLicenseWatcher));
            await ConnectToServerAndStartLicenseWatcher();

            logger.Verbose(nameof(SetupLockdown));
            // SetupLockdown starts the message server, so RPC clients can only connect from here
            // on. An exception from invalid language settings escapes Run, because this call is
            // outside the try below.
            SetupLockdown();

            logger.Verbose(nameof(CreateRuntimeAndRunSafeStart));
            try
            {
                // Failures of the safe start are logged and not rethrown, so Run completes
                // normally and its task does not show the failure.
                await CreateRuntimeAndRunSafeStart(securitySettingsTask);
            }
            catch (Exception e)
            {
                logger.ShouldNotHappen("Error during startup of runtime. " + e);
            }
        }

        /// <summary>
        /// Prepares GarmeVan to become operational
        /// </summary>
        public void PrepareServices()
        {
            // Both local functions are resolver delegates: they look up a keyed MessageClient when
            // a service is resolved, not now. Unless a client is already registered under that
            // key, SetupMessageClients registers one later, so resolving these must wait until it
            // has run.
            MessageClient ServiceClient(IResolverContext r) => r.Resolve<MessageClient>(Constants.RuntimeClientAddress);
            MessageClient ContentServiceClient(IResolverContext r) => r.Resolve<MessageClient>(Constants.RuntimeClientAddressService);
            // Proxy<T> registers a singleton T built from the given client's GetProxy, so each
            // contract proxy is created once, on first use.
            void Proxy<T>(Func<IResolverContext, MessageClient> client) where T : class => container.RegisterDelegate(r => client(r).GetProxy<T>(), Reuse.Singleton);
            // Module registers the implementation as the singleton for the contract. When the RPC
            // type database has info for the contract type, it also exposes it on the message
            // server lazily, so the module is created on the first RPC call or resolve and the
            // same instance serves both.
            void Module<TContract, TModule>() where TModule : TContract
            {
                container.Register<TContract, TModule>(Reuse.Singleton);
                if (JsonRPC.Reflection.RPCTypeInfoDatabase.Get(typeof(TContract)) != null)
                    messageServer.Handler.RegisterLazyInstance(() => container.Resolve<TContract>());
            }

            // Both logger registrations read the field on each resolve, so they give null before
            // SetupLogger and the created logger after it. The first registers under the imported
            // ILogger alias, the second under the common logger contract.
            container.RegisterDelegate(_ => logger);
            container.RegisterDelegate<GarmeVan.Common.Contracts.Logger.ILogger>(_ => logger);
            container.RegisterInstance(messageServer);
            container.RegisterInstance(messageServer.Handler);
            container.RegisterInstance(new JsonSerializer());
            // The null key makes this the default, unkeyed MessageClient registration. Every
            // listed key, the null one included, resolves to the same runtime client instance.
            foreach (string key in new[] { null, "ServiceMessageClient", "garmeVan.core.miniDump", "MessageClient", "LocalMessageClient", "PublicIn-kiosk", StringTable.aud(-1276466171) })
                container.RegisterDelegate(ServiceClient, serviceKey: key);
            // The content service proxy uses the second client, keyed with the service address
            // constant; all other service proxies below share the runtime client.
            container.RegisterDelegate(ContentServiceClient, serviceKey: "IContentService");
            Proxy<IContentService>(ContentServiceClient);
            Proxy<IGarmeVanServiceRuntime>(ServiceClient);
            Proxy<IGarmeVanServiceSystem>(ServiceClient);
            Proxy<IGarmeVanServiceProcesses>(ServiceClient);
            Proxy<IGarmeVanServiceLan>(ServiceClient);
            Proxy<IGarmeVanServiceUsers>(ServiceClient);
            Proxy<IGarmeVanServiceStartup>(ServiceClient);
            Proxy<IGarmeVanServicePrinters>(ServiceClient);
            Proxy<IGarmeVanServiceLogger>(ServiceClient);
            Proxy<IGarmeVanServiceApplicationEntry>(ServiceClient);
            Proxy<IGarmeVanServiceWifi>(ServiceClient);
            Proxy<IGarmeVanServiceKeyboardDriver>(ServiceClient);
            Proxy<IGarmeVanServiceSecureData>(ServiceClient);
            Proxy<IGarmeVanServiceMiniDump>(ServiceClient);

            // These registrations are container-only and not exposed on the message server.
            // SetupLockdown and StartRuntimeScript later register the runtime, lockdown and script
            // instances there explicitly.
            container.Register<IRuntime, Runtime>(Reuse.Singleton);
            container.Register<ILockdown, Lockdown>(Reuse.Singleton);
            container.Register<RuntimeScript, RuntimeScript>(Reuse.Singleton);
            container.Register<IRemoteClientPortResolver, RemoteClientPortResolver>(Reuse.Singleton);
            container.Register<IStatesService, StatesService>(Reuse.Singleton);
            container.Register<IBlackboardService, BlackboardService>(Reuse.Singleton);
            container.Register<IClientRegistrationService, ClientRegistrationService>(Reuse.Singleton);
            Module<IPathResolver, GarmeVan.Modules.PathResolver.PathResolver>();
            // DryIoc fills the hook's bool constructor parameter from RequestResolver at
            // resolution time, so the value reflects the configuration only if the hook is
            // resolved after LoadConfig.
            container.Register<GarmeVan.Modules.Hook.NativeInterProcessHook, GarmeVan.Modules.Hook.NativeInterProcessHook>(Reuse.Singleton, made: Parameters.Of.Type<bool>(RequestResolver));
            container.Register<GarmeVan.Modules.Browsers.Edge.EdgeProfileKeepAlive, GarmeVan.Modules.Browsers.Edge.EdgeProfileKeepAlive>(Reuse.Singleton);
            container.Register<GarmeVan.Modules.Browsers.Edge.WebView2Globals, GarmeVan.Modules.Browsers.Edge.WebView2Globals>(Reuse.Singleton);
            // The factory list is built once, on the first resolve, and each factory receives the
            // container itself.
            container.RegisterDelegate<System.Collections.Generic.IEnumerable<GarmeVan.Modules.Contracts.Applications.IApplicationFactory>>(_ => new GarmeVan.Modules.Contracts.Applications.IApplicationFactory[]
            {
                new GarmeVan.Modules.Applications.Factories.ExecutableApplicationFactory(container),
                new GarmeVan.Modules.Applications.Factories.HtmlApplicationFactory(container),
                new GarmeVan.Modules.Applications.Factories.ElectronApplicationFactory(container),
                new GarmeVan.Modules.Applications.Factories.NodeJsApplicationFactory(container),
                new GarmeVan.Modules.Applications.Factories.UwpApplicationFactory(container),
            }, Reuse.Singleton);
            // Each contract below becomes a container singleton and, if it has RPC type info, is
            // served lazily over the message server.
            Module<global::GarmeVan.Modules.Contracts.Accessibility.IAccessibility, global::GarmeVan.Modules.Accessibility.Accessibility>();
            Module<global::GarmeVan.Modules.Contracts.ActivityTracker.IActivityTracker, global::GarmeVan.Modules.ActivityTracker.ActivityTracker>();
            Module<global::GarmeVan.Modules.Contracts.AdBlock.IAdBlock, global::GarmeVan.Modules.AdBlock.AdBlock>();
            Module<global::GarmeVan.Modules.Contracts.Applications.IApplications, global::GarmeVan.Modules.Applications.Applications>();
            Module<global::GarmeVan.Modules.Contracts.Areas.IAreas, global::GarmeVan.Modules.Areas.Areas>();
            Module<global::GarmeVan.Modules.Contracts.Audio.IAudio, global::GarmeVan.Modules.Audio.Audio>();
            Module<global::GarmeVan.Modules.Contracts.BasicAuthenticationAutomations.IBasicAuthenticationAutomations, global::GarmeVan.Modules.BasicAuthenticationAutomations.BasicAuthenticationAutomations>();
            Module<global::GarmeVan.Modules.Contracts.Battery.IBattery, global::GarmeVan.Modules.Battery.Battery>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.IBrowserExtensions, global::GarmeVan.Modules.Browsers.BrowserExtensions>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.IBrowserHelper, global::GarmeVan.Modules.Browsers.BrowserHelper>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.IBrowsers, global::GarmeVan.Modules.Browsers.Browsers>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.ICertificateErrors, global::GarmeVan.Modules.Browsers.CertificateErrors>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.ISingleSignOn, global::GarmeVan.Modules.Browsers.SingleSignOn>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.ISuggestions, global::GarmeVan.Modules.Browsers.Suggestions>();
            Module<global::GarmeVan.Modules.Contracts.Browsers.IUrlGuesser, global::GarmeVan.Modules.Browsers.UrlGuesser>();
            Module<global::GarmeVan.Modules.Contracts.Certificates.ICertificates, global::GarmeVan.Modules.Certificates.Certificates>();
            Module<global::GarmeVan.Modules.Contracts.Cryptography.ICryptography, global::GarmeVan.Modules.Cryptography.Cryptography>();
            Module<global::GarmeVan.Modules.Contracts.Debug.IDebug, global::GarmeVan.Modules.Debug.Debug>();
            Module<global::GarmeVan.Modules.Contracts.Debug.IDevTools, global::GarmeVan.Modules.Debug.DevTools>();
            Module<global::GarmeVan.Modules.Contracts.Devices.IDevices, global::GarmeVan.Modules.Devices.Devices>();
            Module<global::GarmeVan.Modules.Contracts.Displays.IDisplays, global::GarmeVan.Modules.Displays.Displays>();
            Module<global::GarmeVan.Modules.Contracts.Downloads.IDownloads, global::GarmeVan.Modules.Downloads.Downloads>();
            Module<global::GarmeVan.Modules.Contracts.Environment.IEnvironment, global::GarmeVan.Modules.Environment.Environment>();
            Module<global::GarmeVan.Modules.Contracts.FileSystem.IApplicationIcon, global::GarmeVan.Modules.FileSystem.ApplicationIcon>();
            Module<global::GarmeVan.Modules.Contracts.FileSystem.IFile, global::GarmeVan.Modules.FileSystem.File>();
            Module<global::GarmeVan.Modules.Contracts.FileSystem.IFileIcon, global::GarmeVan.Modules.FileSystem.FileIcon>();
            Module<global::GarmeVan.Modules.Contracts.Gestures.IGestures, global::GarmeVan.Modules.Gestures.Gestures>();
            Module<global::GarmeVan.Modules.Contracts.Images.IImages, global::GarmeVan.Modules.Images.Images>();
            Module<global::GarmeVan.Modules.Contracts.Input.IKeyboard, global::GarmeVan.Modules.Input.Keyboard>();
            Module<global::GarmeVan.Modules.Contracts.Input.IKeyboardDriverKeyBlocker, global::GarmeVan.Modules.Input.KeyboardDriverKeyBlocker>();
            Module<global::GarmeVan.Modules.Contracts.Input.IKeyboardLayouts, global::GarmeVan.Modules.Input.KeyboardLayouts>();
            Module<global::GarmeVan.Modules.Contracts.Input.IMouse, global::GarmeVan.Modules.Input.Mouse>();
            Module<global::GarmeVan.Modules.Contracts.Input.IMouseHighlighters, global::GarmeVan.Modules.Input.MouseHighlight.MouseHighlighters>();
            Module<global::GarmeVan.Modules.Contracts.Input.ITouch, global::GarmeVan.Modules.Input.Touch>();
            Module<global::GarmeVan.Modules.Contracts.Localization.ILocalization, global::GarmeVan.Modules.Localization.Localization>();
            Module<global::GarmeVan.Modules.Contracts.Maintenance.IMaintenance, global::GarmeVan.Modules.Maintenance.Maintenance>();
            Module<global::GarmeVan.Modules.Contracts.Memory.IMemoryWatcher, global::GarmeVan.Modules.Memory.MemoryWatcher>();
            Module<global::GarmeVan.Modules.Contracts.MessageClientProxies.IMessageClientProxies, global::GarmeVan.Modules.MessageClientProxies.MessageClientProxies>();
            Module<global::GarmeVan.Modules.Contracts.MessageHubs.IMessageHubs, global::GarmeVan.Modules.MessageHubs.MessageHubs>();
            Module<global::GarmeVan.Modules.Contracts.Network.INetworkAdapters, global::GarmeVan.Modules.Network.NetworkAdapters>();
            Module<global::GarmeVan.Modules.Contracts.Network.INetworkRequests, global::GarmeVan.Modules.Network.NetworkRequests>();
            Module<global::GarmeVan.Modules.Contracts.ObjectModelAccess.IObjectModelAccess, global::GarmeVan.Modules.ObjectModelAccess.ObjectModelAccess>();
            Module<global::GarmeVan.Modules.Contracts.Payment.IPayment, global::GarmeVan.Modules.Payment.Payment>();
            Module<global::GarmeVan.Modules.Contracts.Plugins.IPlugins, global::GarmeVan.Modules.Plugins.Plugins>();
            Module<global::GarmeVan.Modules.Contracts.Prerequisites.IPrerequisites, global::GarmeVan.Modules.Prerequisites.Prerequisites>();
            Module<global::GarmeVan.Modules.Contracts.Printers.IPrinters, global::GarmeVan.Modules.Printers.Printers>();
            Module<global::GarmeVan.Modules.Contracts.Processes.IProcessBlocker, global::GarmeVan.Modules.Processes.ProcessBlocker>();
            Module<global::GarmeVan.Modules.Contracts.Registry.IRegistry, global::GarmeVan.Modules.Registry.Registry>();
            Module<global::GarmeVan.Modules.Contracts.RemoteControl.IRemoteControl, global::GarmeVan.Modules.RemoteControl.RemoteControl>();
            Module<global::GarmeVan.Modules.Contracts.Resources.IResources, global::GarmeVan.Modules.Resources.Resources>();
            Module<global::GarmeVan.Modules.Contracts.Screenshots.IScreenshots, global::GarmeVan.Modules.Screenshots.Screenshots>();
            Module<global::GarmeVan.Modules.Contracts.ScriptRunner.IScriptRunner, global::GarmeVan.Modules.ScriptRunner.ScriptRunner>();
            Module<global::GarmeVan.Modules.Contracts.Sessions.ISessions, global::GarmeVan.Modules.Sessions.Sessions>();
            Module<global::GarmeVan.Modules.Contracts.SiteRemote.IBlackboard, global::GarmeVan.Modules.SiteRemote.Blackboard>();
            Module<global::GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote, global::GarmeVan.Modules.SiteRemote.SiteRemote>();
            Module<global::GarmeVan.Modules.Contracts.SpeechRecognizer.ISpeechRecognizer, global::GarmeVan.Modules.SpeechRecognizer.SpeechRecognizer>();
            Module<global::GarmeVan.Modules.Contracts.Storage.IStorage, global::GarmeVan.Modules.Storage.Storage>();
            Module<global::GarmeVan.Modules.Contracts.Timers.ITimers, global::GarmeVan.Modules.Timers.Timers>();
            Module<global::GarmeVan.Modules.Contracts.ToastMessages.IToastMessages, global::GarmeVan.Modules.ToastMessages.ToastMessages>();
            Module<global::GarmeVan.Modules.Contracts.UI.Dialogs.IDialogs, global::GarmeVan.Modules.UI.Dialogs.Dialogs>();
            Module<global::GarmeVan.Modules.Contracts.UI.ITaskbar, global::GarmeVan.Modules.UI.Taskbar>();
            Module<global::GarmeVan.Modules.Contracts.UI.ITheme, global::GarmeVan.Modules.UI.Theme>();
            Module<global::GarmeVan.Modules.Contracts.Users.IUsers, global::GarmeVan.Modules.Users.Users>();
            Module<global::GarmeVan.Modules.Contracts.VideoCapturing.IVideoCapturing, global::GarmeVan.Modules.VideoCapturing.VideoCapturing>();
            Module<global::GarmeVan.Modules.Contracts.VirtualKeyboard.IVirtualKeyboard, global::GarmeVan.Modules.VirtualKeyboard.VirtualKeyboard>();
            Module<global::GarmeVan.Modules.Contracts.WebFilter.IGenericUrlFilterHelper, global::GarmeVan.Modules.WebFilter.GenericUrlFilterHelper>();
            Module<global::GarmeVan.Modules.Contracts.WebFilter.ISchemeBlocker, global::GarmeVan.Modules.WebFilter.SchemeBlocker>();
            Module<global::GarmeVan.Modules.Contracts.WebFilter.ISiteClassificator, global::GarmeVan.Modules.WebFilter.SiteClassificator>();
            Module<global::GarmeVan.Modules.Contracts.WebFilter.IUrlBlocker, global::GarmeVan.Modules.WebFilter.UrlBlocker>();
            Module<global::GarmeVan.Modules.Contracts.WebPageAutomations.IWebPageAutomations, global::GarmeVan.Modules.WebPageAutomations.WebPageAutomations>();
            Module<global::GarmeVan.Modules.Contracts.Wifi.IWifi, global::GarmeVan.Modules.Wifi.Wifi>();
            Module<global::GarmeVan.Modules.Contracts.Windows.INotificationIcons, global::GarmeVan.Modules.Windows.NotificationIcons.NotificationIcons>();
            Module<global::GarmeVan.Modules.Contracts.Windows.IUIAutomationElements, global::GarmeVan.Modules.Windows.UIAutomationElements.UIAutomationElements>();
            Module<global::GarmeVan.Modules.Contracts.Windows.IWindowAreaRestrictor, global::GarmeVan.Modules.Windows.WindowHandler.WindowAreaRestrictor>();
            Module<global::GarmeVan.Modules.Contracts.Windows.IWindowBlocker, global::GarmeVan.Modules.Windows.WindowHandler.WindowBlocker>();
            Module<global::GarmeVan.Modules.Contracts.Windows.IWindows, global::GarmeVan.Modules.Windows.Windows>();
        }

        private void ReportRuntimeIsRunning()
        {
            // The service is told that the runtime is running, after its crash check, only when
            // the runtime client connected in SetupMessageClients; otherwise only the log lines
            // below are written.
            if (messageClientRuntimeService.IsStarted)
            {
                var serviceRuntime = messageClientRuntimeService.GetProxy<IGarmeVanServiceRuntime>();
                serviceRuntime.CheckGarmeVanHasCrashedAbnormally();
                serviceRuntime.ReportRuntimeIsRunning();
            }

            logger.Verbose(nameof(ReportRuntimeIsRunning));
            // In emergency mode the start is logged as a warning that names the mode, and the
            // normal Info start line is skipped.
            if (EmergencyModeHelper.IsEmergencyMode)
            {
                logger.Log(LogLevel.Warn, string.Format("{0} started in emergency mode {1}.", GetVersionString(), EmergencyModeHelper.EmergencyMode), facility: nameof(Module), type: LogType.Startup);
                return;
            }

            logger.Log(LogLevel.Info, "Started " + GetVersionString() + ".", facility: nameof(Module), type: LogType.Startup);
        }

        private void LogStartupInfo()
        {
            // Needs the startup settings from the service, so nothing is logged when the runtime
            // client is not connected.
            if (!messageClientRuntimeService.IsStarted)
                return;

            StartupSettings startupSettings = messageClientRuntimeService.GetProxy<IGarmeVanServiceStartup>().CurrentStartupSettings;
            string shellReplacement = startupSettings.ShellReplacement.ToString();
            // Example: shell replacement switched on for the kiosk user only gives "True (kiosk
            // user only)".
            if (startupSettings.ShellReplacementForSkUserOnly)
                shellReplacement += " (kiosk user only)";

            string autoLogon = startupSettings.AutoLogon.ToString();
            // With auto logon, the user is tagged local or domain through IsLocalMachineDomain,
            // e.g. "True (local user ...)"; without auto logon the text is just "False".
            if (startupSettings.AutoLogon)
            {
                var autoLogonUser = new UserInfo(startupSettings.AutoLogonCredentials.UserName, startupSettings.AutoLogonCredentials.Domain);
                if (autoLogonUser.IsLocalMachineDomain)
                    autoLogon += string.Format(" (local user {0})", autoLogonUser);
                else
                    autoLogon += string.Format(" (domain user {0})", autoLogonUser);
            }

            UserInfo currentUser = UserInfo.CurrentUser;
            if (currentUser.IsLocalMachineDomain)
                logger.Log(LogLevel.Debug, string.Format("Run mode: {0}, auto logon: {1}, shell replacement: {2}, local user: {3}", RegistryAccess.RunMode, autoLogon, shellReplacement, currentUser));
            else
                logger.Log(LogLevel.Debug, string.Format("Run mode: {0}, auto logon: {1}, shell replacement: {2}, domain user: {3}", RegistryAccess.RunMode, autoLogon, shellReplacement, currentUser));

            // A disabled User Account Control is additionally reported as a warning.
            if (!RegistryAccess.IsUACEnabled)
                logger.Log(LogLevel.Warn, "User Account Control is disabled.");
        }

        private string GetVersionString()
        {
            // Builds the line written by ReportRuntimeIsRunning from the entry assembly's version,
            // its link time and its build configuration attribute.
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            DateTime buildDate = GetLinkerTimestamp();
            string configuration = Assembly.GetEntryAssembly().GetCustomAttributes<AssemblyConfigurationAttribute>().FirstOrDefault()?.Configuration ?? string.Empty;
            // Outside beta, any configuration other than Release (compared ignoring case) is
            // dropped so it does not appear. Traces: "Release" gives "Release build". In beta,
            // "Debug" gives "Debug build (debugging)" and any other non-empty name gets " build
            // (custom)". Outside beta, "Debug" becomes empty.
            if (!string.IsNullOrEmpty(configuration) && !RegistryAccess.IsBeta && !configuration.Equals("Release", StringComparison.InvariantCultureIgnoreCase))
                configuration = string.Empty;
            else if (configuration == "Release")
                configuration += " build";
            else if (configuration.StartsWith("Debug"))
                configuration += " build (debugging)";
            else if (!string.IsNullOrEmpty(configuration))
                configuration += " build (custom)";

            var versionString = new StringBuilder("Runtime");
            if (RegistryAccess.IsBeta)
                versionString.Append(" (beta)");
            versionString.Append(string.Format(" {0}, built {1}", version, buildDate));
            if (!string.IsNullOrEmpty(configuration))
                versionString.Append(", " + configuration);
            return versionString.ToString();
        }

        private static DateTime GetLinkerTimestamp()
        {
            // Reads the first 2048 bytes of the entry assembly file; the PE headers must lie
            // within them for the offsets below to be in range.
            var buffer = new byte[2048];
            using (var stream = new FileStream(Assembly.GetEntryAssembly().Location, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, 2048);
            }

            // In the PE format, the Int32 at offset 60 is the file offset of the PE signature.
            // Eight bytes past it lies the COFF header's TimeDateStamp, in seconds since the Unix
            // epoch.
            DateTime linkTime = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));
            // Converts to local time by adding only the whole-hour part of the current time zone's
            // offset at that instant.
            return linkTime.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(linkTime).Hours);
        }

        private void LogRpcError(RpcError error, string method, string source)
        {
            // The error is turned into an exception only to get its stack trace, which is placed
            // on its own line when present.
            string stackTrace = error.ToException().StackTrace;
            if (!string.IsNullOrEmpty(stackTrace))
                stackTrace = "\n" + stackTrace;

            // Errors without a method name are logged without the "in <method>" part. The code is
            // cast to the ErrorCode enum so its name is printed, under the RPC facility.
            if (string.IsNullOrEmpty(method))
            {
                logger.Error(string.Format("RPC error {0}: {1}{2}", (RpcError.ErrorCode)error.Code, error.Message, stackTrace), "RPC");
                return;
            }

            logger.Error(string.Format("RPC error in {0}: {1}: {2}{3}", method, (RpcError.ErrorCode)error.Code, error.Message, stackTrace), "RPC");
        }

        private void LogRequestTakesTooLong(MethodCallRequest request)
        {
            // The whole request is serialized to JSON so the warning shows it exactly as received.
            JObject json = JObject.FromObject(request);
            logger.Warn(string.Format("Request takes too long: {0}", json), "RPC");
        }

        private async Task CreateRuntimeAndRunSafeStart(Task<UpdateSecuritySettingsResult> securitySettingsTask)
        {
            // Each stage can end start-up. A null runtime (exit requested, or emergency mode) or a
            // security restart stops here, so the later stages can assume a normal start with a
            // runtime.
            IRuntime runtime = await CreateRuntime();
            if (runtime == null)
                return;

            if (!await CheckSecuritySettingsResult(runtime, securitySettingsTask))
                return;

            // The debug window check runs on its own without being awaited; prerequisites, splash
            // screen and runtime script follow in order.
            ShowDebugWindowIfConfigured();
            await ShowFirstStartDialogAndExitOnFailure(runtime);
            await StartMediaShellAndReadyEvent(runtime);
        }

        private async Task<IRuntime> CreateRuntime()
        {
            IRuntime runtime = null;
            // The runtime is resolved on a thread-pool thread; the lambda returns true when it has
            // already asked the runtime to exit.
            bool isExiting = await Task.Run(() =>
                {
                    runtime = container.Resolve<IRuntime>(); // creates it only (so far)
                    ((Runtime)runtime).HandleForcedCacheClear();

                    // Subscribing before the runtime starts ensures the SiteRemote job handler is
                    // created when Started fires.
                    runtime.Started += SetupSiteRemoteAutomationJob;

                    // handle config null
                    if (this.config == null && (!EmergencyModeHelper.IsEmergencyMode))
                    {
                        // Without a configuration, outside emergency mode, start-up is abandoned
                        // by requesting an immediate machine reboot marked as a failure.
                        runtime.Exit(new ExitSettings {Type = ExitType.RestartNow, Target = ExitTarget.MachineReboot, Reason = "Failed to load configuration", AsFailure = true});
                        return true;
                    }

                    return false;
                });

            if (isExiting)
                return null;

            // In emergency mode the emergency window replaces the normal start, and returning null
            // stops the remaining start-up stages.
            if (EmergencyModeHelper.IsEmergencyMode)
            {
                StartEmergencyWindow();
                // Stops the messy logmessages.
                logger.CacheLogMessages = false;
                return null;
            }

            return runtime;
        }

        private void ShowDebugWindowIfConfigured()
        {
            Task.Run(() => DialogTimeout());
        }

        private static async Task<bool> CheckSecuritySettingsResult(IRuntime runtime, Task<UpdateSecuritySettingsResult> securitySettingsTask)
        {
            // The security update started earlier in Run is joined here; a RestartNeeded result
            // restarts GarmeVan and stops the start-up chain.
            if (await securitySettingsTask == UpdateSecuritySettingsResult.RestartNeeded)
            {
                runtime.Exit(new ExitSettings {Type = ExitType.RestartNow, Target = ExitTarget.GarmeVan, Reason = "Security settings have been updated"});
                return false;
            }

            return true;
        }

        private async Task ShowFirstStartDialogAndExitOnFailure(IRuntime runtime)
        {
            // In beta builds, holding Shift during start skips both the prerequisites dialog and
            // the splash screen. GetAsyncKeyState returns nonzero when the key is down or was
            // pressed since the last query.
            if (runtime.IsBeta && User32Compatibility.GetAsyncKeyState(VirtualKeyShift) != 0)
                return;

            // Prerequisites are only checked on the first runtime start, and the splash screen
            // follows once that dialog's task completes.
            if (runtime.IsFirstRuntimeStart)
                await CheckPrerequisites();
            ShowSplashScreenIfNecessary();
        }

        private async Task StartMediaShellAndReadyEvent(IRuntime runtime)
        {
            // Start-up is reported finished only when the script signals ready. If the script is
            // disposed first, neither the report nor the second forced cache clear happens.
            if (await StartRuntimeScript())
            {
                runtime.ReportFinishedStartup();
                ((Runtime)runtime).HandleForcedCacheClear();
            }
        }

        private async Task ConnectToServerAndStartLicenseWatcher()
        {
            // The logon window emergency mode skips both the server connection and the license
            // watcher.
            if (EmergencyModeHelper.EmergencyMode == EmergencyMode.LogonWindow)
                return;

            var statesService = container.Resolve<IStatesService>();
            // A wait dialog is shown for the whole retry loop and is closed when the using block
            // ends, whether a connection was made or not.
            using (WaitDialog.CreateDisposable(true, "Connecting to server..."))
            {
                int failedAttempts = 0;
                // Up to 15 attempts, one second apart. Refused connections do not count as
                // failures, while any other error ends the loop at the third one. Example: a
                // server that refuses every time is tried 15 times over about 14 seconds.
                // ConfigureAwait(false) lets the rest of this method continue off the caller's
                // context.
                for (int attempt = 0; attempt < 15; ++attempt)
                {
                    try
                    {
                        await statesService.WhenConnectionToServerCompleted().ConfigureAwait(false);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!IsConnectionRefused(e))
                            failedAttempts++;

                        // The last attempt, or the third counted failure, logs the error and gives
                        // up; start-up continues without a connection.
                        if (attempt == 14 || failedAttempts == 3)
                        {
                            logger.Error(string.Format("Connection to server could not be established: {0}", e));
                            break;
                        }

                        await Task.Delay(1000).ConfigureAwait(false);
                    }
                }
            }

            // The license watcher is created by the container but not registered. It is started
            // even when no connection was made, and Dispose disposes it.
            licenseWatcher = container.New<LicenseWatcher>();
            if (RegistryAccess.IsBeta)
            {
                // Only beta builds forward the watcher's own log entries into the runtime log.
                licenseWatcher.LogGenerated += LogFromLicenseWatcher;
            }

            licenseWatcher.Start();
        }

        private void LogFromLicenseWatcher(LogEntry logEntry)
        {
            // Copies every field of the entry, including its UTC time, so the logged entry keeps
            // the watcher's level, facility and timestamp.
            logger.Log(logEntry.Level, logEntry.Text, facility: logEntry.Facility, type: logEntry.Type,
                parameters: logEntry.Parameters, dateTimeUTC: logEntry.TimeUTC);
        }

        private static bool IsConnectionRefused(Exception e)
        {
            // Only an HttpRequestException counts, and only when some exception in its inner chain
            // is a SocketException with ConnectionRefused. The outer exception is not itself
            // checked as a socket error.
            if (!(e is HttpRequestException))
                return false;

            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                if (inner is SocketException socketEx && socketEx.SocketErrorCode == SocketError.ConnectionRefused)
                    return true;

            return false;
        }

        private Task<UpdateSecuritySettingsResult> UpdateSecuritySettings()
        {
            logger.Verbose($"Calling {nameof(UpdateSecuritySettings)}");
            // The returned task is not awaited here; Run holds it and CheckSecuritySettingsResult
            // awaits it after the runtime is created.
            SecurityPatcherUpdater updater = new SecurityPatcherUpdater(container, logger);
            return updater.UpdateSecuritySettingsAsync();
        }

        private Task CheckPrerequisites()
        {
            // With nothing unfulfilled, a completed task is returned; otherwise the task of the
            // shown prerequisites dialog is returned.
            if (!container.Resolve<IPrerequisites>().HasUnfullfilledPrerequisites)
                return Task.CompletedTask;

            return container.Resolve<IDialogs>().CreatePrerequisitesDialog().Show();
        }

        private void ShowSplashScreenIfNecessary()
        {
            // Only an explicit false suppresses the splash screen; a missing config or UI section
            // still shows it.
            if (config?.Ui?.ShowSplashScreen == false)
                return;

            container.Resolve<IDialogs>().ShowSplashScreen();
        }

        private void SetupMessageClients()
        {
            //Setup MessageClient for Runtime Service
            messageClientRuntimeService = container.Resolve<MessageClient>(Constants.RuntimeClientAddress, IfUnresolved.ReturnDefaultIfNotRegistered);

            // A client already registered under the key is reused. Otherwise a pingable client to
            // the runtime service address is created and registered, so the resolver delegates
            // from PrepareServices return this same instance.
            if (messageClientRuntimeService == null)
            {
                messageClientRuntimeService = new PingableMessageClient(Constants.RuntimeClientAddress, Constants.RuntimeServiceAddress);
                container.RegisterInstance(messageClientRuntimeService, serviceKey: Constants.RuntimeClientAddress);
            }

            //Setup MessageClient for Facade Service
            messageClientFacadeService = container.Resolve<MessageClient>(Constants.RuntimeClientAddressService, IfUnresolved.ReturnDefaultIfNotRegistered);

            if (messageClientFacadeService == null)
            {
                // The facade client connects to the same service address, under its own key.
                messageClientFacadeService = new PingableMessageClient(Constants.RuntimeClientAddressService, Constants.RuntimeServiceAddress);
                container.RegisterInstance(messageClientFacadeService, serviceKey: Constants.RuntimeClientAddressService);
            }

            // Started with the arguments 10000 and false. If the runtime client does not come up,
            // the facade client is never started, and later steps check IsStarted to skip their
            // service calls.
            messageClientRuntimeService.Start(10000, false);

            if (!messageClientRuntimeService.IsStarted)
                return;

            messageClientFacadeService.Start(10000, false);
        }

        private void SetupLogger()
        {
            // The logger sends through the runtime client and caches messages at first;
            // CreateRuntime turns caching off in emergency mode.
            logger = new Logger(messageClientRuntimeService, LogFacilities.GarmeVan) { CacheLogMessages = true };
            messageServer.Handler.RegisterInstance(logger);

            // With RPC logging enabled in the registry, all RPC events are logged; otherwise only
            // RPC calls are.
            logger.LogRPCSystem(messageServer, RegistryAccess.ShouldLogRPC ? RPCLogFlags.All : RPCLogFlags.RpcCalls, "RPC");

            // Unauthorized pipe clients are only logged; the handler does not act on the
            // connection.
            messageServer.ClientNotAuthorized += HandleNotAuthorizedClientConnection;
        }

        private void HandleNotAuthorizedClientConnection(MessageServer server, ClientConnection clientConnection, IClientConnectionAuthorizator authorizator)
        {
            logger.Error($"Client connection is not authorized: {clientConnection.GetClientConnectionInfo()}", nameof(Module));
        }

        private void SetupPonger()
        {
            // Runs before the logger exists, so both handlers below check the logger for null.
            Ponger.Current.PingTimeoutImminent += PingTimeoutImminent;
            Ponger.Current.PingerNotReachable += PingerNotReachable;
            Ponger.Current.Start(nameof(Runtime), true);
            // The dispatcher of the thread that calls Run is stored and registered as pingable, so
            // a blocked runtime thread shows up in PingTimeoutImminent.
            dispatcherRuntime = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Ponger.Current.AddPingableDispatcher(dispatcherRuntime, "RuntimeDispatcher");
        }

        private void PingerNotReachable(bool reported)
        {
            // A pinger exit that was not reported is only a warning; a reported one is logged as
            // an error.
            if (!reported)
            {
                logger?.Warn("Pinger exited.");
                return;
            }
            logger?.Error("Pinger exited unexpectedly!");
        }

        private void PingTimeoutImminent(PingableComponent[] unpingableComponents)
        {
            // Lists the descriptions of all components that did not answer, one per line.
            if (logger == null)
                return;
            logger.Warn($"One or more components of GarmeVan Runtime are not pingable: {string.Join("\n", unpingableComponents.Select(c => c.Description))}");
        }

        private void SetupLockdown()
        {
            // The runtime and lockdown singletons are registered on the handler as instances, so
            // resolving them here creates them if they do not exist yet.
            messageServer.Handler.RegisterInstance(container.Resolve<IRuntime>());
            messageServer.Handler.RegisterInstance(container.Resolve<ILockdown>());

            ILocalization localization = container.Resolve<ILocalization>();
            // Without a config, the languages are left as they are. Invalid language settings are
            // logged and rethrown, which aborts Run before the message server starts.
            if (this.config != null)
            {
                try
                {
                    localization.AvailableLanguages = this.config.Ui.Language.AvailableLanguages;
                    string language = this.config.Ui.Language.DefaultLanguage;
                    // The configured default language becomes both the fallback and the current
                    // language.
                    localization.FallbackLanguage = language;
                    localization.CurrentLanguage = language;
                }
                catch
                {
                    logger.ShouldNotHappen($"Configured available languages are invalid.");
                    throw;
                }
            }
            messageServer.Handler.RegisterInstance(localization);

            // The server is made pingable and started only after all the instances above are
            // registered.
            Ponger.Current.AddMessageServerAsPingable(messageServer);
            messageServer.Start();
        }

        private bool LoadConfig()
        {
            // Dont show monolithic config dialog in Emergency Mode
            if (EmergencyModeHelper.EmergencyMode == EmergencyMode.LogonWindow || EmergencyModeHelper.EmergencyMode == EmergencyMode.EditInitialization)
                return false;

            // Both expanded paths and both message clients are handed to the loader, which decides
            // where the configuration comes from.
            try
            {
                var environment = container.Resolve<IEnvironment>();
                var serviceRuntimePath = environment.Expand(Constants.ServicePath);
                var runtimePath = environment.Expand(Constants.RuntimePath);

                // Load configuration from service, or standalone
                var configWithMetaData = ConfigLoader.LoadConfig(serviceRuntimePath, runtimePath, messageClientRuntimeService, messageClientFacadeService);
                // Problems are written to the log first. Any load error then rejects the whole
                // configuration and leaves config as it was, which is null during start-up.
                configWithMetaData.ReportLoadProblems(logger, nameof(Module));
                if (configWithMetaData.LoadErrors.Length != 0)
                {
                    logger.ShouldNotHappen("Error loading configuration.");
                    return false;
                }

                // On success, the raw JSON is registered under the key "original", next to the
                // typed config and its description, for later resolution.
                config = configWithMetaData;
                container.RegisterInstance(configWithMetaData.Json, serviceKey: "original");
                container.RegisterInstance(config);
                container.RegisterInstance(configWithMetaData.ConfigurationDescription);
            }
            catch (JsonReaderException jex)
            {
                // A JSON parse error logs only its message, while other exceptions are logged in
                // full; both reset config to null.
                logger.ShouldNotHappen("Error while loading or saving config file." + jex.Message);
                config = null;
                return false;
            }
            catch (Exception e)
            {
                logger.ShouldNotHappen("Error while loading or saving config file." + e);
                config = null;
                return false;
            }

            return true;
        }

        private void SetupMiniDump()
        {
            // The mini dump proxy stays null when the runtime client is not connected. Dumps on
            // failure are enabled when the config asks for them or in any beta build.
            IGarmeVanServiceMiniDump miniDump = null;
            if (messageClientRuntimeService.IsStarted)
                miniDump = messageClientRuntimeService.GetProxy<IGarmeVanServiceMiniDump>();
            bool create = config?.Debug?.CreateProcessDumpOnFailure == true ||
                RegistryAccess.IsBeta;
            MiniDumpHelper.HandleUnhandledApplicationExceptions(create, miniDump, LogMiniDumpMessage, MiniDumpHelper.WriteEventLogEntry);
        }

        private void LogMiniDumpMessage(string message)
        {
            // Prefixes the helper's messages with "MiniDump: " and logs them at Info level.
            logger?.Info("MiniDump: " + message);
        }

        private void ControlLockdown(bool enable = true)
        {
            // Skipped in emergency mode, where Run never applies the lockdown.
            if (EmergencyModeHelper.IsEmergencyMode)
                return;

            try
            {
                // The service applies the patcher when enable is true and revokes it when false,
                // given the expanded service and runtime paths. A separate Environment instance is
                // built here for the expansion instead of being resolved from the container.
                var serviceUsers = messageClientRuntimeService.GetProxy<IGarmeVanServiceUsers>();
                var environment = new Modules.Environment.Environment(new JsonSerializer());
                serviceUsers.ApplyOrRevokePatcher(
                    environment.Expand(Constants.ServicePath),
                    environment.Expand(Constants.RuntimePath),
                    enable);
            }
            catch (Exception e)
            {
                // Failures are logged but not rethrown, so neither Run nor Dispose stops on them.
                logger.Error("Error while controling Lockdown." + e, nameof(Module));
            }
        }

        private void SetupSiteRemoteAutomationJob()
        {
            // Called from the runtime's Started event; the handler stored here is disposed in
            // Dispose.
            siteRemoteJobHandler = new global::GarmeVan.Modules.SiteRemote.SiteRemoteJobHandler(container, logger);
        }

        private Task<bool> StartRuntimeScript()
        {
            // Returns a task that completes with true when the script reports ready, or false when
            // it is disposed first. A pingable component named after RuntimeScript is tracked
            // until then.
            var completionSource = new TaskCompletionSource<bool>();
            var syncRoot = new object();
            bool isFinished = false;
            PingableComponent pingComponent = Ponger.Current.AddPingableComponent(nameof(RuntimeScript), null);

            void Finish(bool result)
            {
                // The lock and the isFinished flag let only the first of the two events count; the
                // later one returns without touching the task.
                lock (syncRoot)
                {
                    if (isFinished)
                        return;

                    isFinished = true;
                    // Removing the ping component and both handlers ends tracking. Errors while
                    // unsubscribing are ignored so the result is still set.
                    pingComponent.Dispose();
                    try
                    {
                        runtimeScript.RuntimeScriptDisposed -= OnRuntimeScriptDisposed;
                        runtimeScript.RuntimeScriptReady -= OnRuntimeScriptReady;
                    }
                    catch
                    {
                    }

                    completionSource.TrySetResult(result);
                }
            }

            void OnRuntimeScriptReady() => Finish(true);

            void OnRuntimeScriptDisposed() => Finish(false);

            // Resolution, registration on the message server, subscription and Start all happen
            // inside the lock, so an event from another thread cannot complete the task before
            // both handlers are attached. A ready event raised on this thread during Start enters
            // the lock again, because Monitor locks are reentrant.
            lock (syncRoot)
            {
                runtimeScript = container.Resolve<RuntimeScript>();
                messageServer.Handler.RegisterInstance(runtimeScript);
                runtimeScript.RuntimeScriptReady += OnRuntimeScriptReady;
                runtimeScript.RuntimeScriptDisposed += OnRuntimeScriptDisposed;
                runtimeScript.Start(config);
            }

            return completionSource.Task;
        }

        /// <summary>
        /// Returns whether printing is disabled or does not show the printing dialog.
        /// </summary>
        /// <param name="resolveRequest">Request</param>
        /// <returns>true if default print settings are used, otherwise false</returns>
        private bool RequestResolver(Request resolveRequest)
        {
            // Supplies the bool for NativeInterProcessHook; with no config loaded the result stays
            // false. Example: printing enabled with ShowPrintingDialog gives false, while disabled
            // printing, or any other behavior, gives true.
            bool defaultSettingsFlag = false;

            if (config != null)
            {
                defaultSettingsFlag = !config.Printing.Enabled || config.Printing.Behavior != PrintBehavior.ShowPrintingDialog;
            }

            return defaultSettingsFlag;
        }

        /// <summary>
        /// Resolves <typeparamref name="TInterface"/> from the DI container.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <typeparam name="TImplementation"></typeparam>
        /// <returns>Instances implentation TImplementation as interface type TInterface</returns>
        private TInterface resolveAs<TInterface, TImplementation>() where TImplementation : TInterface
        {
            // TImplementation only constrains the call; the container returns whatever is
            // registered for TInterface.
            return container.Resolve<TInterface>();
        }

        private void StartEmergencyWindow()
        {
            logger.Verbose("NewRuntimeService");
            // The window is created through the container without being registered and is shown
            // right away; CreateRuntime calls this only in emergency mode.
            var emergencyWindow = container.New<EmergencyWindow>();
            logger.Verbose(nameof(StartEmergencyWindow));
            emergencyWindow.Show();
        }

        private void DialogTimeout()
        {
            // Runs on a pool thread started by ShowDebugWindowIfConfigured. IDebug is always
            // resolved, but the window is only made visible when either debug flag in the config
            // is true.
            var debug = container.Resolve<IDebug>();
            if (this.config?.Debug?.ShowDebugWindow == true || this.config?.Debug?.ShowAdvancedOptionsInDebugWindow == true)
            {
                debug.IsDebugWindowVisible = true;
            }
        }
    }
}

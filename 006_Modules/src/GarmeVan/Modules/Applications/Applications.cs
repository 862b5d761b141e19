/*
 * Keeps a registry of application instances created either from configuration entries or from
 * ad-hoc start parameters, picking a factory by the start-parameter kind and binding each instance
 * to a named session. Every creation path ends in CreateApplicationByConfig, which wires the
 * instance's events to this class's own events and adds it to the shared list guarded by
 * _thisLock. OnApplicationExited may later remove and dispose it. Lookups by name or process id
 * scan a snapshot copy of that list. Configs must be supplied through Initialize or InitializeSync
 * before GetApplicationConfigByName can find any entry, and names for unnamed configs are
 * generated so an identical config reuses an existing name.
 */
using DryIoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Watchdog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Remote.Primitives;
using IApplication = GarmeVan.Modules.Contracts.Applications.IApplication;
using IApplications = GarmeVan.Modules.Contracts.Applications.IApplications;

namespace GarmeVan.Modules.Applications
{
    public class Applications : IApplications, IDelayedInitializable<ApplicationConfig[]>, IDisposable
    {
        /// <summary>
        /// Live instances; every read or write happens under _thisLock, and outside readers get a
        /// copy through All so they can iterate without holding the lock.
        /// </summary>
        private readonly List<IApplication> _all = new();
        private readonly IEnumerable<IApplicationFactory> _applicationFactories;
        private readonly Container _container;
        private readonly ISessions _sessions;

        /// <summary>
        /// Guards _all and the config swap; _createLock below is separate so a whole find-or-create
        /// in CreateApplication is serialized without blocking plain lookups.
        /// </summary>
        private readonly object _thisLock = new object();
        private readonly object _createLock = new object();
        /// <summary>
        /// Starts empty rather than null, so a name lookup before initialization throws the "not
        /// found" exception instead of a null reference.
        /// </summary>
        private ApplicationConfig[] _applicationConfigs = Array.Empty<ApplicationConfig>();
        private bool _initialized;

        public Applications(Container container, ISessions sessions, IEnumerable<IApplicationFactory> applicationFactories)
        {
            _sessions = sessions;
            _container = container;
            _applicationFactories = applicationFactories;
        }

        public event ApplicationShouldExitEventHandler ShouldExit;
        
        public event ApplicationExitedEventHandler Exited;

        public event ApplicationStartedEventHandler Started;

        public bool IsInitialized
        {
            get { return _initialized; }
            private set { _initialized = value; }
        }

        public IApplication[] All
        {
            get
            {
                lock (_thisLock)
                    return _all.ToArray();
            }
        }

        public IApplication Current
        {
            get
            {
                // The calling application is found through the process id of the current JSON-RPC
                // client connection; connections that cannot report one give null.
                var processIdProvider = JsonRPC.ClientConnection.Current as IClientConnectionProcessIdProvider;
                if (processIdProvider != null)
                    return GetApplicationByProcessId((uint)processIdProvider.ProcessId);
            
                return null;
            }
        }

        public IApplication CreateApplicationByName(string appName, string sessionName)
        {
            var applicationConfig = GetApplicationConfigByName(appName);
            return CreateApplicationByConfig(applicationConfig, sessionName);
        }

        public IApplication CreateApplicationByConfig(ApplicationConfig applicationConfig, string sessionName)
        {
            if (applicationConfig.Name == null)
            {
                // With an empty prefix an executable config whose path is "app.exe" becomes
                // "__app.exe"; the generated name is written back into the caller's config object.
                applicationConfig.Name = GenerateApplicationNameForConfig(applicationConfig, string.Empty);
            }

            // Only the first factory with a matching kind is used, so further registrations for
            // the same kind are ignored.
            var applicationFactory = _applicationFactories.FirstOrDefault(a => a.Kind == applicationConfig.StartParameters.Kind);
            if (applicationFactory == null)
                throw new InvalidOperationException($"There is no application factory registered for application kind {applicationConfig.StartParameters.Kind}.");

            // A null session name falls back to the default session; an unknown name throws rather
            // than creating a session.
            sessionName = sessionName ?? "DefaultSession";
            var session = _sessions.GetSessionByName(sessionName);

            if (session == null)
                throw new InvalidOperationException("Cant create Session with Name: " + sessionName + " because no session with this name was found!");

            var application = applicationFactory.Create(applicationConfig, session);
            // Exited goes through a local handler that may unregister the instance, while
            // ShouldExit and Started are simply re-raised with the same arguments.
            application.Exited += OnApplicationExited;
            application.ShouldExit += (app) => ShouldExit?.Invoke(app);
            application.Started += (app, isFirstStart, processId) => Started?.Invoke(app, isFirstStart, processId);

            // The instance is registered only after the factory succeeded, so a throwing factory
            // leaves the list unchanged.
            lock (_thisLock)
                _all.Add(application);

            return application;
        }

        private void OnApplicationExited(IApplication sender, int exitCode, bool dueToException)
        {
            // Listeners are notified before any removal, so during their handlers the application
            // still appears in All.
            Exited?.Invoke(sender, exitCode, dueToException);

            // Applications that exited because of an exception, or whose config does not ask for
            // removal, stay registered.
            if (dueToException || !sender.Config.RemoveApplicationWhenApplicationExits)
                return;

            lock (_thisLock)
                _all.Remove(sender);
            // Disposal runs on the thread pool, outside the application's own exit callback.
            Task.Run(sender.Dispose);
        }

        public IApplication GetApplicationByProcessId(uint processId)
        {
            // Id 0 never matches; otherwise the first application reporting any relationship to
            // the process wins.
            if (processId > 0)
            {
                return All.FirstOrDefault(a => a.GetProcessRelationship(processId) != WatchdogProcessRelationship.None);
            }
            
            return null;
        }

        public ApplicationAndRelationship GetApplicationAndRelationshipByProcessId(uint processId)
        {
            // The id is unsigned, so this only catches 0; an empty result carries no application.
            if (processId <= 0)
                return new ApplicationAndRelationship();

            foreach (var application in All)
            {
                var relationship = application.GetProcessRelationship(processId);

                if (relationship != WatchdogProcessRelationship.None)
                {
                    return new ApplicationAndRelationship
                    {
                        Application = application,
                        ProcessRelationship = relationship
                    };
                }
            }
            
            return new ApplicationAndRelationship();
        }

        public IApplication GetApplicationByName(string appName)
        {
            // Names can repeat when new instances are allowed, and only the first match in list
            // order is returned.
            return All.FirstOrDefault(a => a.Name == appName);
        }

        public ApplicationConfig GetApplicationConfigByName(string appName)
        {
            // Matching uses ordinary string equality, so it is case-sensitive.
            var applicationConfig = _applicationConfigs.FirstOrDefault(config => config.Name == appName);
            if (applicationConfig == null)
                throw new InvalidOperationException("There is no application with the name: '" + appName + "' found in the config");
            return applicationConfig;
        }

        public void LaunchUnmanagedExecutable(UnmanagedProcessConfig config)
        {
            // Fire-and-forget: the caller is not told whether the start failed, and an exception
            // inside the task goes unobserved.
            Task.Run(() =>
            {
                var processStartInfo = new ProcessStartInfo
                {
                    Arguments = config.Arguments,
                    FileName = config.FilePath,
                    WorkingDirectory = config.WorkingDirectory,
                    Verb = config.Verb,
                    UseShellExecute = config.UseShellExecute
                };

                // Only the local Process handle is released; the started process keeps running.
                // The null check covers Process.Start returning no Process object.
                Process.Start(processStartInfo)?.Dispose();
            });
        }

        public IApplication CreateElectronApplication(CreateElectronStartParameters startParameters,
            string session = "DefaultSession", ApplicationConfig? additionalApplicationConfig = null)
        {
            return CreateApplication(startParameters, session, additionalApplicationConfig);
        }

        public IApplication CreateProcessApplication(CreateProcessStartParameters startParameters,
            string session = "DefaultSession", ApplicationConfig? additionalApplicationConfig = null)
        {
            return CreateApplication(startParameters, session, additionalApplicationConfig);
        }

        private IApplication CreateApplication(ICreateProcessStartParameters startParameters, string session, ApplicationConfig? additionalApplicationConfig)
        {
            // Name falls back from the explicit name to the Electron start script, then to the
            // executable path.
            var name = startParameters.Name;

            if (name == null && startParameters is CreateElectronStartParameters createElectronStartParameters)
            {
                name = createElectronStartParameters.StartScript;
            }
            if (name == null && startParameters is CreateProcessStartParameters createProcessStartParameters)
            {
                name = createProcessStartParameters.FilePath;
            }
            
            IApplication? instance = null;

            lock (_createLock)
            {
                // When a new instance is not allowed, an existing application with the same name
                // is reused instead of creating one.
                if (!startParameters.AllowNewInstance)
                {
                    instance = GetApplicationByName(name);
                }

                if (instance == null)
                {
                    // Kind is Electron only for Electron parameters and Executable otherwise; only
                    // the listed fields of additionalApplicationConfig are copied, and
                    // NeedsAuthorizedUser defaults to false.
                    instance = CreateApplicationByConfig(new ApplicationConfig()
                    {
                        Name = name,
                        StartParameters = new ApplicationStartParameters()
                        {
                            Kind = startParameters is CreateElectronStartParameters ? ApplicationKind.Electron : ApplicationKind.Executable,
                            Electron = startParameters is CreateElectronStartParameters ? (ElectronApplicationStartParameters) startParameters : null,
                            Executable = startParameters is CreateProcessStartParameters ? (ExecutableApplicationStartParameters) startParameters : null
                        },
                        AdditionalData = additionalApplicationConfig?.AdditionalData,
                        Authentication = additionalApplicationConfig?.Authentication,
                        InitialPositionRule = additionalApplicationConfig?.InitialPositionRule,
                        NeedsAuthorizedUser = additionalApplicationConfig?.NeedsAuthorizedUser ?? false,
                        WatchdogConfig = additionalApplicationConfig?.WatchdogConfig
                    }, session);
                }
            }
            

            // Starting or activating happens outside _createLock, so a slow Start does not block
            // other creations.
            if (startParameters.AutoStart)
            {
                // A reused or new instance that is not running is started; for a running one, its
                // visible windows are activated.
                if (!instance.IsRunning)
                {
                    instance.Start();
                }
                else
                {
                    // Instance is already running, bring its visible windows to front
                    var windows = _container.Resolve<IWindows>().All.Where(w => w.IsVisible && w.Application == instance).ToArray();

                    foreach (var window in windows)
                    {
                        window.Activate();
                    }
                }
            }

            return instance;
        }

        public void InitializeSync(ApplicationConfig[] applicationConfigs)
        {
            // Configs and the initialized flag are set together under the same lock that guards
            // the instance list.
            lock (_thisLock)
            {
                SetApplicationConfigs(applicationConfigs);
                IsInitialized = true;
            }
        }

        public Task Initialize(ApplicationConfig[] applicationConfigs)
        {
            // Same work as InitializeSync, moved onto the thread pool.
            return Task.Run(() => InitializeSync(applicationConfigs));
        }

        public void Dispose()
        {
            
            // Iterates a snapshot; disposed applications are not removed from the list.
            foreach (var app in All)
            {
                app.Dispose();
            }
        }

        private void SetApplicationConfigs(ApplicationConfig[] applicationConfigs)
        {
            _applicationConfigs = applicationConfigs;
        }

        /// <summary>
        /// Returns a valid application name for a given config.
        /// </summary>
        /// <param name="config">Application config that should be used for name generation.</param>
        /// <param name="appPrefix">Additional prefix for appname.</param>
        /// <returns>Name that can be the key for the given config.</returns>
        public string GenerateApplicationNameForConfig(ApplicationConfig config, string appPrefix)
        {
            appPrefix = appPrefix ?? string.Empty;
            // The config is serialized and its Name dropped so that two configs differing only in
            // name compare as equal text.
            var configWithoutName = JObject.FromObject(config, JsonSerializerHelper.DefaultSerializer);
            configWithoutName.Remove(nameof(ApplicationConfig.Name));


            string fallbackName = config.Name;

            if (string.IsNullOrEmpty(config.Name))
            {
                // Executables fall back to their file path and UWP apps to the package name, or
                // the family name when that is null; any other kind, including Electron, gets
                // "error".
                switch (config.StartParameters.Kind)
                {
                    case ApplicationKind.Executable:
                        fallbackName = config.StartParameters.Executable.FilePath;
                        break;
                    case ApplicationKind.Uwp:
                        fallbackName = config.StartParameters.Uwp.PackageName.Name ?? config.StartParameters.Uwp.PackageName.FamilyName;
                        break;
                    default:
                        fallbackName = "error";
                        break;
                }
            }

            // Held so the scan in GenerateName sees a list that no creation or exit can change
            // midway.
            lock (_thisLock)
            {
                return GenerateName(appPrefix, fallbackName, configWithoutName.ToString());
            }
        }

        private string GenerateName(string appPrefix, string baseName, string serializedCommonConfig)
        {
            var counter = 1;
            while (true)
            {
                var found = true;
                // For prefix "" and base "app.exe" the candidates are "__app.exe", then
                // "_2_app.exe", "_3_app.exe", and so on.
                var newAppName = counter == 1 ? appPrefix + "__" + baseName : $"{appPrefix}_{counter}_{baseName}";

                // Only instances of the concrete Application type are compared, since their
                // CreationConfig is needed; other IApplication types are skipped.
                foreach (var existing in _all.OfType<Application>())
                {
                    var configWithoutName = JObject.FromObject(existing.CreationConfig, JsonSerializerHelper.DefaultSerializer);
                    configWithoutName.Remove(nameof(ApplicationConfig.Name));
                    // A candidate already used by an identical config returns that name; one used
                    // by a different config moves on to the next counter.
                    if (existing.Name == newAppName)
                    {
                        // Check if the io config without the name is identical
                        if (serializedCommonConfig == configWithoutName.ToString())
                        {
                            // We have something identical so we can return the name
                            return existing.Config.Name;
                        }
                        else
                        {
                            // Same key but the config is different, generate new name
                            found = false;
                            break;
                        }
                    }
                }
                
                // Still true when no registered application holds this candidate name, so the
                // candidate is free.
                if (found)
                {
                    return newAppName;
                }

                counter++;
            }
        }

        private void TriggerZOrderHandlerIfNeeded()
        {
            // Resolved from the container at call time; passed as a callback to PrepareAsync
            // below.
            _container.Resolve<IWindows>().TriggerZOrderHandler();
        }

        public async Task PrepareUWPSupportAsync()
        {
            // Connects to the shell's message pipe on the local server; the client is disposed
            // once preparation finishes.
            using (var garmeVanShellMessageClient = new PingableMessageClient(JsonRPC.Windows.NetPipes.NetPipeNames.BuildMessageNetPipeName(GarmeVan.Common.Module.MessageServerNames.Shell), JsonRPC.Windows.NetPipes.NetPipeNames.LocalServer))
            {
                // PrepareAsync receives the client's start method, an action telling the shell
                // that UWP support is needed, and the z-order trigger.
                await ClientStartupHelper.PrepareAsync(garmeVanShellMessageClient.StartAsync, async () =>
                {
                    await garmeVanShellMessageClient.GetProxy<IShell>()
                        .SetUwpSupportNeeded(true);
                }, TriggerZOrderHandlerIfNeeded).ConfigureAwait(false);
            }
        }
    }
}

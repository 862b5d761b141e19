/*
 * Builds client-side service wrappers from interfaces already in the host's service locator,
 * registers those wrappers back into the same locator, and then adds the monitored applications
 * named in configuration to the app tracker. Initialize must run before Dispose, because Dispose
 * reads the serviceLocator and monitoredApps fields that Initialize sets. Dispose removes from the
 * tracker exactly the entries that LoadMonitoredApps added. For its own locator role, the
 * component answers null for every requested type.
 */
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.Manager;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common.JobSystem;
using GarmeVan.Remote.Client;
using GarmeVan.Remote.Client.Monitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Client.Monitoring
{
  /// <summary>
  /// Links the component to the nested Arguments type, which Initialize expects as its arguments
  /// object.
  /// </summary>
  [ComponentConfigurationType(typeof(Arguments))]
  public class RemoteMonitoringComponent : IComponent, IServiceLocator
  {
    /// <summary>
    /// Assigned once in the static constructor, so it is ready before Initialize logs.
    /// </summary>
    static readonly ILogger Log;

    ClientRegistrationService _clientRegistrationService;
    AppTrackerService _appTrackerService;
    ClientMessageLoggerService _clientMessageLoggerService;
    SystemEventLoggerService _systemEventLoggerService;
    AppJobManagerService _appJobManagerService;
    ConfigurationsService _configurationService;
    BlackboardService _blackboardService;

    /// <summary>
    /// Starts empty so that Dispose has nothing to remove when Initialize never loaded a
    /// configuration.
    /// </summary>
    IEnumerable<k_ApplicationConfiguration> monitoredApps = Enumerable.Empty<k_ApplicationConfiguration>();
    IServiceLocator serviceLocator;

    // IComponent members

    public void Initialize(IServiceLocator svLocator, object arguments)
    {
      Requires.NotNull(svLocator, nameof(svLocator));
      serviceLocator = svLocator;

      // All seven wrappers are constructed before the first TryRegister. If constructing any of
      // them throws, no wrapper has been registered yet.
      _clientRegistrationService = new ClientRegistrationService(
          serviceLocator.FindThrow<IClientRegistration>(),
          serviceLocator.FindThrow<IClientRegistrator>(),
          serviceLocator.FindThrow<IClientAutoRegistrationStatus>(),
          serviceLocator.FindThrow<IClientDefaultConnectionManager>());
      _appTrackerService = new AppTrackerService(serviceLocator.FindThrow<ISessionInformation>(), serviceLocator.FindThrow<IAppTracker>());
      _clientMessageLoggerService = new ClientMessageLoggerService(serviceLocator.FindThrow<IMessageLogWithTime>());

      _systemEventLoggerService = new SystemEventLoggerService(serviceLocator.FindThrow<ISessionInformation>());
      _appJobManagerService = new AppJobManagerService(serviceLocator.FindThrow<IJobPool>());

      _configurationService = new ConfigurationsService(serviceLocator.FindThrow<IConfigFileManager>());
      _blackboardService = new BlackboardService(serviceLocator.FindThrow<IBlackboardManager>());

      // The registration results are discarded, so Initialize carries on whatever each call
      // reports.
      _ = serviceLocator.TryRegister(_clientRegistrationService);
      _ = serviceLocator.TryRegister(_appTrackerService);
      _ = serviceLocator.TryRegister(_clientMessageLoggerService);
      _ = serviceLocator.TryRegister(_systemEventLoggerService);
      _ = serviceLocator.TryRegister(_appJobManagerService);
      _ = serviceLocator.TryRegister(_configurationService);
      _ = serviceLocator.TryRegister(_blackboardService);

      // The as cast yields null for a missing arguments object or one of another type.
      // LoadMonitoredApps then falls back to an empty application list.
      LoadMonitoredApps(arguments as Arguments);

      Log.Info("initialized.");
    }

    private void LoadMonitoredApps(Arguments args)
    {
      k_MonitoredAppsConfiguration monitoredAppsConfiguration = null;
      // Both the configuration name and the element path must be set. For example, a name with a
      // null path leaves monitoredAppsConfiguration null and the tracker receives nothing.
      if (args != null)
      {
        var configurationManager = serviceLocator.GetConfigurationManager();
        if (args.MonitoredAppsConfig != null && args.MonitoredAppsConfigPath != null)
        {
          var configuration = configurationManager.GetConfiguration(args.MonitoredAppsConfig);
          if (configuration != null)
            monitoredAppsConfiguration = configuration.GetElement<k_MonitoredAppsConfiguration>(args.MonitoredAppsConfigPath);
        }
      }
      // A missing configuration or a null Applications list both become an empty sequence, so
      // later loops never see null.
      monitoredApps = monitoredAppsConfiguration?.Applications ?? Enumerable.Empty<k_ApplicationConfiguration>();

      var appTracker = serviceLocator.FindThrow<IAppTracker>();

      foreach (var app in monitoredApps)
      {
        appTracker.Add(app);
      }
    }

    public void Dispose()
    {
      // TryFind rather than FindThrow lets Dispose finish, and log, even when the tracker is no
      // longer registered.
      if (serviceLocator.TryFind(out IAppTracker appTracker))
      {
        foreach (var app in monitoredApps)
        {
          appTracker.Remove(app);
        }
      }

      Log.Info("RemoteMonitoringComponent disposed.");
    }

    // IServiceLocator members

    public object FindService(Type ak_Type)
    {
      return null;
    }

    // class members

    static RemoteMonitoringComponent()
    {
      // The static constructor runs before the first use of the class, so every instance shares
      // this one logger.
      var factory = LoggerFactory.Default;
      Log = factory.Create(nameof(RemoteMonitoringComponent));
    }

    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class Arguments
    {
      [XmlElement("MonitoredAppsConfig")]
      public string MonitoredAppsConfig { get; set; }

      [XmlElement("MonitoredAppsConfigPath")]
      public string MonitoredAppsConfigPath { get; set; }

      [XmlElement("MaintenanceConfig")]
      public string MaintenanceConfig { get; set; }

      [XmlElement("MaintenanceConfigPath")]
      public string MaintenanceConfigPath { get; set; }
    }
  }
}

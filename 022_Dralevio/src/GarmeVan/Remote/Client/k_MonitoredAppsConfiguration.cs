using System.Collections.Generic;

using Dralevio.Configuration;

namespace GarmeVan.Remote.Client;

/// <summary>
/// The XML "MonitoredApps" tag.
/// </summary>
[ConfigurationElement]
public class k_MonitoredAppsConfiguration
{
  #region Properties (1)

  /// <summary>
  /// Gets the list of the defined monitored programs.
  /// </summary>
  [ConfigurationProperty("Applications")]
  [ConfigurationList("Application")]
  public List<k_ApplicationConfiguration> Applications { get; set; }

  #endregion Properties
}

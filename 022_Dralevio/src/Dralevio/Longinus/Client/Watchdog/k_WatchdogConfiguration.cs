using System.Collections.Generic;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Watchdog;

/// <summary>
/// Specifies a watchdog configuration.
/// </summary>
[ConfigurationElement]
public class k_WatchdogConfiguration
{
  #region Constructors (1)

  /// <summary>
  /// A parameterless constructor for the instance.
  /// </summary>
  public k_WatchdogConfiguration()
  {
  }

  #endregion Constructors

  #region Properties (1)

  /// <summary>
  /// The collection of the k_RuleConfiguration.
  /// </summary>
  [ConfigurationProperty("Rules")]
  [ConfigurationList("Rule")]
  public List<k_RuleConfiguration> Rules { get; set; }

  #endregion Properties
}

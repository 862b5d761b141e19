using System.Collections.Generic;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Watchdog;

/// <summary>
/// Specifies an action to perform.
/// </summary>
[ConfigurationElement]
public class k_ActionConfiguration
{
  #region Constructors (1)

  /// <summary>
  /// A parameterless constructor for the instance.
  /// </summary>
  public k_ActionConfiguration()
  {
  }

  #endregion Constructors

  #region Properties (4)

  [ConfigurationProperty("Arguments")]
  [ConfigurationDictionary("Argument", "Name", "Value")]
  public Dictionary<string, string> Arguments { get; set; }

  [ConfigurationProperty("ActionId")]
  public string ActionId { get; set; }

  [ConfigurationProperty("ActionAlias")]
  public string ActionAlias { get; set; }

  /// <summary>
  /// The list of the subactions, the execution depends on a parent action.
  /// </summary>
  [ConfigurationProperty("SubActions")]
  [ConfigurationList("Action")]
  public List<k_ActionConfiguration> SubActions { get; set; }

  #endregion Properties
}

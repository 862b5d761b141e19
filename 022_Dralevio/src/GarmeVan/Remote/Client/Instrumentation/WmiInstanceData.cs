using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Remote.Client.Instrumentation;

/// <summary>
/// A WMI instance description: name and list of properties.
/// </summary>
public class WmiInstanceData
{
  #region Properties (2)

  /// <summary>
  /// Gets or sets the WMI instance name.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets the instance properties.
  /// </summary>
  public List<WmiPropertyData> Properties { get; } = new List<WmiPropertyData>(10);

  #endregion Properties


  public override bool Equals(object obj)
  {
    var instanceData = obj as WmiInstanceData;
    if (instanceData == null)
    {
      return false;
    }

    return string.Equals(Name, instanceData.Name) && Properties.SequenceEqual(instanceData.Properties);
  }

  public override int GetHashCode()
  {
    var hash = 17;
    hash = (hash * 23) + (Name ?? "").GetHashCode();
    foreach (var property in Properties)
    {
      hash = (hash * 23) + property.GetHashCode();
    }

    return hash;
  }
}

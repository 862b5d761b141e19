using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Remote.Client.Instrumentation;

/// <summary>
/// A description of the instance property: name, type and collection of values. 
/// </summary>
public class WmiPropertyData
{
  #region Properties (3)

  /// <summary>
  /// Gets or sets the name of a WMI instance property.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets or sets the type of a WMI instance property.
  /// </summary>
  public int Type { get; set; }

  /// <summary>
  /// Gets the values of a WMI instance property. A property can be a simple one or array based.
  /// </summary>
  public List<string> Value { get; } = new List<string>(2);

  #endregion Properties

  public override bool Equals(object obj)
  {
    var propertyData = obj as WmiPropertyData;
    if (propertyData == null)
    {
      return false;
    }

    return string.Equals(Name, propertyData.Name) && Type == propertyData.Type && Value.SequenceEqual(propertyData.Value);
  }
  public override int GetHashCode()
  {
    var hash = 17;
    hash = (hash * 23) + (Name ?? "").GetHashCode();
    hash = (hash * 23) + Type.GetHashCode();
    foreach (var value in Value)
    {
      hash = (hash * 23) + value.GetHashCode();
    }

    return hash;
  }
}

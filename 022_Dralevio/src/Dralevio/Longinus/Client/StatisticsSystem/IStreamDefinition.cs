using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Defines the methods and properties exposed by an object that maintains data about
/// a data stream.
/// </summary>
public interface IStreamDefinition
{
  /// <summary>
  /// A name value.
  /// </summary>
  string Name { get; set; }

  /// <summary>
  /// A statistics value type.
  /// </summary>
  e_StatisticsValueType ValueType { get; set; }
}

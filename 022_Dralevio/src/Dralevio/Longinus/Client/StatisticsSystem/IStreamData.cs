using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Defines the methods and properties exposed by an object that represents a data stream.
/// </summary>
public interface IStreamData
{
  /// <summary>
  /// The data stream definition that provides the stream name and the stream value type.
  /// </summary>
  IStreamDefinition? StreamDefinition { get; }

  /// <summary>
  /// Provides the data in the requested type.
  /// </summary>
  IStatisticsSample<T>[]? GetData<T>();
}

using System;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Defines a basic stream definition.
/// </summary>
public class k_StreamDefinition : IStreamDefinition
{
  #region Properties (3)
  
  /// <summary>
  /// An accociated stream index within a data source.
  /// </summary>
  public long Idx { get; set; }

  #region Implementation of IStreamDefinition

  /// <summary>
  /// A name value.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// A statistics value type.
  /// </summary>
  public e_StatisticsValueType ValueType { get; set; }

  #endregion

  #endregion Properties

  #region Constructors (3)

  /// <summary>
  /// Initializes a new instance of the k_StreamDefinition class.
  /// </summary>
  public k_StreamDefinition()
  {
    ValueType = e_StatisticsValueType.Int32;
    Name = string.Empty;
  }

  /// <summary>
  /// Initializes a new instance of the k_StreamDefinition class.
  /// </summary>
  public k_StreamDefinition(string streamName, e_StatisticsValueType valueType)
  {
    Name = streamName;
    ValueType = valueType;
  }

  /// <summary>
  /// Initializes a new instance of the k_StreamDefinition class.
  /// </summary>
  public k_StreamDefinition(long streamIdx, string streamName, e_StatisticsValueType valueType)
  {
    Idx = streamIdx;
    Name = streamName;
    ValueType = valueType;
  }

  #endregion Constructors
}

/*
 * Extension helpers for IStatisticsManager that wrap raw timestamps and values into
 * k_StatisticsSample objects and hand them to the manager's AddData. The AddDataNDefinition
 * variants treat an ArgumentOutOfRangeException from AddData as an undefined stream: they register
 * a k_StreamDefinition whose value type is mapped from T through the valuesTypes table, then retry
 * once. UpdateDefinition replaces a stream definition by removing it by name and adding the new
 * one.
 */
using System;
using System.Collections.Generic;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Defines extension methods for the IStatisticsManager interface.
/// </summary>
public static class IStatisticsManagerExt
{
  #region Fields (1)

  /// <summary>
  /// Maps CLR types to statistics value types; only bool, int, long, double and float are listed,
  /// so DetectValueType rejects any other T.
  /// </summary>
  private static readonly List<KeyValuePair<Type, e_StatisticsValueType>> valuesTypes;

  #endregion Fields

  #region Constructors (1)

  static IStatisticsManagerExt()
  {
    valuesTypes = new List<KeyValuePair<Type, e_StatisticsValueType>>(10);
    valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(bool), e_StatisticsValueType.Boolean));
    valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(int), e_StatisticsValueType.Int32));
    valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(long), e_StatisticsValueType.Int64));
    valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(double), e_StatisticsValueType.Double));
    valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(float), e_StatisticsValueType.Float));
  }

  #endregion Constructors

  #region Methods (8)

  /// <summary>
  /// Reverse of the valuesTypes table: each listed value type maps to its CLR type, and any other
  /// value falls back to typeof(object).
  /// </summary>
  private static Type DetectType(e_StatisticsValueType ae_ValueType)
  {
    switch (ae_ValueType)
    {
      case e_StatisticsValueType.Int32:
        return typeof(int);

      case e_StatisticsValueType.Int64:
        return typeof(long);

      case e_StatisticsValueType.Float:
        return typeof(float);

      case e_StatisticsValueType.Double:
        return typeof(double);

      case e_StatisticsValueType.Boolean:
        return typeof(bool);

      default:
        return typeof(object);
    }
  }
  private static e_StatisticsValueType DetectValueType(Type type)
  {
    // Find returns a default KeyValuePair when nothing matches, whose Key is null, so a null Key
    // marks an unmapped type; for example typeof(decimal) reaches the throw.
    KeyValuePair<Type, e_StatisticsValueType> statisticsValueType = valuesTypes.Find(pair => pair.Key == type);
    if (statisticsValueType.Key == null)
    {
      throw new ArgumentException("Unable to map type " + type + " to statistics value type");
    }

    return statisticsValueType.Value;
  }
  /// <summary>
  /// Adds the data represented by the given IStatisticsSample object to an internally
  /// managed collection of samples.
  /// </summary>
  public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples)
  {
    // An ArgumentOutOfRangeException is taken as an undefined stream: the definition is added and
    // AddData retried once, and a second exception propagates. For an unmapped T, DetectValueType
    // throws ArgumentException from inside the catch.
    try
    {
      ak_StatisticsManager.AddData(as_StreamName, ak_Samples);
    }
    catch (ArgumentOutOfRangeException)
    {
      ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
      ak_StatisticsManager.AddData(as_StreamName, ak_Samples);
    }
  }
  /// <summary>
  /// Adds data with the given time stamp and value.
  /// </summary>
  public static void AddData<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, DateTime ar_UtcTimeStamp, T ak_Value)
  {
    // Wraps a single timestamp and value into one sample and calls the single-sample interface
    // overload.
    ak_StatisticsManager.AddData(as_StreamName, new k_StatisticsSample<T>(ar_UtcTimeStamp, ak_Value));
  }
  /// <summary>
  /// Adds data with the given time stamp and value.
  /// </summary>
  public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, DateTime ar_UtcTimeStamp, T ak_Value)
  {
    try
    {
      AddData(ak_StatisticsManager, as_StreamName, ar_UtcTimeStamp, ak_Value);
    }
    catch (ArgumentOutOfRangeException)
    {
      ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
      AddData(ak_StatisticsManager, as_StreamName, ar_UtcTimeStamp, ak_Value);
    }
  }
  /// <summary>
  /// Adds a collection of data.
  /// </summary>
  public static void AddData<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<T> ak_Values)
  {
    List<IStatisticsSample<T>> lk_StisticsSamples = new List<IStatisticsSample<T>>();

    // Timestamps and values are paired by position, stopping at the shorter sequence; three
    // timestamps with two values yield two samples.
    using(IEnumerator<T> lk_ValuesEnumerator = ak_Values.GetEnumerator())
    {
      foreach(DateTime lr_Time in ak_UtcTimeStamps)
      {
        if(!lk_ValuesEnumerator.MoveNext()) break;
        lk_StisticsSamples.Add(new k_StatisticsSample<T>(lr_Time, lk_ValuesEnumerator.Current));
      }
    }

    // The samples are collected into a list first, so the manager receives a finished collection
    // rather than a lazy sequence.
    ak_StatisticsManager.AddData(as_StreamName, lk_StisticsSamples);
  }
  /// <summary>
  /// Adds a collection of data.
  /// </summary>
  public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<T> ak_Values)
  {
    // Same retry pattern; on retry both input sequences are enumerated again to rebuild the sample
    // list.
    try
    {
      AddData(ak_StatisticsManager, as_StreamName, ak_UtcTimeStamps, ak_Values);
    }
    catch (ArgumentOutOfRangeException)
    {
      ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
      AddData(ak_StatisticsManager, as_StreamName, ak_UtcTimeStamps, ak_Values);
    }
  }
  public static void UpdateDefinition(this IStatisticsManager ak_StatisticsManager, IStreamDefinition ak_StreamDefinition)
  {
    // The removal result is ignored, so this also works for a name with no prior definition; per
    // the interface, removing a definition drops that stream's stored data too.
    ak_StatisticsManager.RemoveDefiniton(ak_StreamDefinition.Name);
    ak_StatisticsManager.AddDefinition(ak_StreamDefinition);
  }

  #endregion Methods
}

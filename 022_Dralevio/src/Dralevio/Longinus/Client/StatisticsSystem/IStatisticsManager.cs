namespace Dralevio.Longinus.Client.StatisticsSystem;

using System;
using System.Collections.Generic;

using Dralevio.Longinus.Common;

/// <summary>
/// Defines the methods exposed by a class responsible for accumulating statistical
/// data for a proprietary service.
/// </summary>
/// <remarks>
/// Implementors of this interface should ensure that the
/// DataAdded event is fired whenever data is added to the
/// internal collection of data sources.
/// </remarks>
public interface IStatisticsManager
{
  #region Events

  /// <summary>
  /// Occurs when statistical data has been added.
  /// </summary>
  event Action<IStatisticsManager> SampleAdded;

  #endregion

  #region Methods

  /// <summary>
  /// Adds the data represented by the given IStatisticsSample object to an internally
  /// managed collection of samples.
  /// </summary>
  void AddData<T>(string as_StreamName, IStatisticsSample<T> ak_Sample);

  /// <summary>
  /// Adds the data represented by the given IStatisticsSample object to an internally
  /// managed collection of samples.
  /// </summary>
  void AddData<T>(string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples);

  /// <summary>
  /// Adds designated word for the accosiated data with <paramref name="as_Name"/>. The designated word value will not be checked.
  /// Any clashes with the designated word set can yield in unpredictable behaviour.
  /// <br />
  /// 
  /// Dralevioning of proper designated words is entirely a business of the functionality that manages statistics stream manager.
  /// <br/>
  /// 
  /// If the manager should look up designated word with some designated manager then these aspects should be counted during the class inheritance process.
  /// E.g. some PerformanceCounterStatisticsManager can be derived from the @see IStatisticsManager and can look this designated word up with some
  /// typed enumeration to map aliases with some numeric values.
  /// <br/>
  /// </summary>
  void AddDefinition(IStreamDefinition ak_StreamDefinition);

  /// <summary>
  /// Removes all stored data without removing the definitions of the streams.
  /// </summary>
  void ClearData();

  /// <summary>
  /// Removes all data older than specified timestamp.
  /// </summary>
  /// <param name="ar_TimeStamp">Records older than a timestamp will be removed.</param>
  void ClearData(DateTime ar_TimeStamp);

  /// <summary>
  /// Removes all stored data for a stream without removing the definitions of the streams.
  /// </summary>
  /// <param name="as_StreamName">Name of the data stream to be cleared.</param>
  void ClearData(string as_StreamName);

  /// <summary>
  /// Removes all data for the stream older than a timestamp.
  /// </summary>
  /// <param name="as_StreamName">Name of the data stream to be cleared.</param>
  /// <param name="ar_TimeStamp">Items older than the given timestamp will be deleted.</param>
  void ClearData(string as_StreamName, DateTime ar_TimeStamp);

  /// <summary>
  /// Check whether a stream is present with this name.
  /// </summary>
  /// <param name="as_StreamName">Name of the stream to look up.</param>
  /// <returns>Exists, or not.</returns>
  bool ContainsDefinition(string as_StreamName);

  /// <summary>
  /// Assembles an enumeration of all data stored in 
  /// the internal collection of samples.
  /// </summary>
  /// <returns>An array of IStatisticsSample implementors, each representing a 
  /// single sample.</returns>
  IEnumerable<IStreamData> GetData();

  /// <summary>
  /// Assembles an enumeration of all data stored in 
  /// the internal collection of samples.
  /// </summary>
  /// <returns>
  /// Square-bracket indexer for a named data stream. Returns of the data stream with this name, or NULL
  /// if a stream with this name was not registered.
  /// </returns>
  IStreamData GetData(string as_StreamName);

  /// <summary>
  /// Retrieves all available streams definitions.
  /// </summary>
  /// <returns>All available streams definitions.</returns>
  IEnumerable<IStreamDefinition> GetDefinitions();

  /// <summary>
  /// Removes the stream by its name from the collection of stream definition and also removes all the associated data.
  /// </summary>
  /// <param name="as_StreamName">Stream name to delete the definition of.</param>
  /// <returns>Returns true if the stream was found and removed, return false otherwise.</returns>
  bool RemoveDefiniton(string as_StreamName);

  #endregion
}

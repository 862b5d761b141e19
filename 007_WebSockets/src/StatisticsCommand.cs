/*
 * Packages the statistics manager's buffered samples into a StatisticSendDataCommand and removes
 * them from the manager once the server answers. GetData converts each stream's typed samples into
 * StatisticSample arrays, skips streams with no samples and records the newest timestamp it sent.
 * ProcessResult then calls ClearSentSamples, which clears the manager's data up to that timestamp.
 * The timestamp is state shared between these calls, so a result must be processed after the
 * GetData call that built the batch it acknowledges.
 */
using Microsoft;
using Dralevio.Framework.Net;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class StatisticsCommand : ClientCommandBase
{
  private readonly IStatisticsManager m_StatisticsManager;
  /// <summary>
  /// Latest last-sample UTC time in the batch built by GetData; DateTime.MinValue means nothing was
  /// sent and nothing is cleared.
  /// </summary>
  private DateTime m_TimeStampLastSentSample;
  /// <summary>
  /// Used both as the base command name and as the name on the outgoing data.
  /// </summary>
  public static string CommandName = "StatisticSendDataCommand";

  private DateTime TimeStampLastSentSample
  {
    get => this.m_TimeStampLastSentSample;
    set => this.m_TimeStampLastSentSample = value;
  }

  public StatisticsCommand(IStatisticsManager statisticsManager)
    : base(StatisticsCommand.CommandName, 1)
  {
    Requires.NotNull<IStatisticsManager>(statisticsManager, nameof (statisticsManager));
    this.m_StatisticsManager = statisticsManager;
  }

  public override ClientCommandData GetData()
  {
    // Reset on every call so a previous batch's timestamp cannot clear samples that were not in
    // this one.
    this.TimeStampLastSentSample = DateTime.MinValue;
    List<StratisticStreamData> streams = new List<StratisticStreamData>();
        foreach (Dralevio.Longinus.Client.StatisticsSystem.IStreamData streamData in this.m_StatisticsManager.GetData())
    {
      StatisticStreamDefinition definition = new StatisticStreamDefinition()
      {
        Name = streamData.StreamDefinition.Name,
        ValueType = streamData.StreamDefinition.ValueType
      };
      StatisticSample[] statisticSampleArray;
      // Each supported value type reads the stream through the matching generic GetData overload
      // and boxes the value into StatisticSample; any other type throws and aborts the whole
      // batch.
      switch (definition.ValueType)
      {
        case e_StatisticsValueType.Boolean:
          statisticSampleArray = streamData.GetData<bool>().Select(sample => new StatisticSample()
          {
            TimeStamp = sample.UtcTimeStamp,
            Value = sample.Value
          }).ToArray();
          break;
        case e_StatisticsValueType.Double:
          statisticSampleArray = streamData.GetData<double>().Select(sample => new StatisticSample()
          {
            TimeStamp = sample.UtcTimeStamp,
            Value = sample.Value
          }).ToArray();
          break;
        case e_StatisticsValueType.Float:
          statisticSampleArray = streamData.GetData<float>().Select(sample => new StatisticSample()
          {
            TimeStamp = sample.UtcTimeStamp,
            Value = sample.Value
          }).ToArray();
          break;
        case e_StatisticsValueType.Int32:
          statisticSampleArray = streamData.GetData<int>().Select(sample => new StatisticSample()
          {
            TimeStamp = sample.UtcTimeStamp,
            Value = sample.Value
          }).ToArray();
          break;
        case e_StatisticsValueType.Int64:
          statisticSampleArray = streamData.GetData<long>().Select(sample => new StatisticSample()
          {
            TimeStamp = sample.UtcTimeStamp,
            Value = sample.Value
          }).ToArray();
          break;
        default:
          throw new Exception("Unexpected value type.");
      }
    StratisticStreamData statisticStreamData = new StratisticStreamData()
    {
        StreamDefinition = definition,
        Data = statisticSampleArray
    };
      // Streams without samples are neither sent nor counted toward the timestamp.
      if (!ArrayChecks.IsNotEmpty(statisticStreamData.Data))
        continue;
      streams.Add(statisticStreamData);
      // A stream's last sample is taken as its newest. Across streams the maximum wins: if one
      // stream ends at t=5 and another at t=2, the stored timestamp is t=5.
      DateTime dateTime = statisticStreamData.Data.Last().TimeStamp.UtcDateTime;
      if (dateTime > this.TimeStampLastSentSample)
        this.TimeStampLastSentSample = dateTime;
    }
    // The list is added as one data element after construction with an empty array, so an empty
    // list is still sent when no stream had samples.
    ClientCommandData clientCommandData = new ClientCommandData(StatisticsCommand.CommandName, Array.Empty<object>());
    clientCommandData.AddDataElement(streams);
    return clientCommandData;
  }

  public override Type GetResultType() => typeof (CountClientCommandResult);

  public override void ProcessResult(ClientCommandResult result)
  {
    // Completion is set before the null check, so the command is marked completed even when the
    // check or the cast below throws.
    this.SetCompleted(true);
    Requires.NotNull<ClientCommandResult>(result, nameof (result));
    // The cast throws InvalidCastException if the result is not a CountClientCommandResult; its
    // contents are not used.
    _ = (CountClientCommandResult) result;
    this.ClearSentSamples();
  }

  /// <summary>
  /// Clears the manager's data up to the recorded timestamp; this is skipped when GetData found no
  /// samples.
  /// </summary>
  internal void ClearSentSamples()
  {
    if (!(this.TimeStampLastSentSample != DateTime.MinValue))
      return;
    this.m_StatisticsManager.ClearData(this.TimeStampLastSentSample);
  }
}

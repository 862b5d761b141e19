/*
 * Feeds performance monitor samples to a delayed data source as client commands. The base class is
 * told whether data exists: the constructor checks counters already holding samples, each new
 * sample sets the flag, and each send outcome recomputes it from the monitor. TryGetData builds a
 * command and keeps it in _packetConverter. GetResultType and one of DataProcessed,
 * DataSendingFailed or DataProcessingFailed then need it set, and each of those outcomes clears
 * it.
 */
using System;
using System.Linq;

using Microsoft;

using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// Data source that delivers performance counter data.
/// </summary>
internal sealed class WebSocketCommandDataSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{

    #region Static Fields and Constants

    private static readonly TimeSpan _initialPeriod = TimeSpan.FromMinutes(2);

    private static readonly TimeSpan _retryPeriod = TimeSpan.FromSeconds(5);

    /// <remarks>
    /// With randomized value.
    /// </remarks>
    private static readonly TimeSpan _initialSendData = TimeSpan.FromSeconds(new Random().Next(30, 150));

    #endregion

    #region Fields

    private CounterDataCommand? _packetConverter;

    private readonly IPerformanceMonitor _performanceMonitor;

    #endregion

    #region Constructors

    /// <summary>
    /// The first send delay is drawn once for the type, from 30 to 149 seconds because Random.Next
    /// excludes its upper bound, so every instance shares it.
    /// </summary>
    public WebSocketCommandDataSource(ILoggerFactory loggerFactory, IPerformanceMonitor performanceMonitor) :
        base(loggerFactory.Create(ResourceStringDecoder.GetString(-1797219080)), ResourceStringDecoder.GetString(-1797219195),
            new DelayStrategy(_initialSendData, _initialPeriod, _retryPeriod, true),
            HasPerformanceData(performanceMonitor))
    {

        Requires.NotNull(loggerFactory, ResourceStringDecoder.GetString(-1797224448));
        Requires.NotNull(performanceMonitor, ResourceStringDecoder.GetString(-1797221939));

        _performanceMonitor = performanceMonitor;
        // Every sample marks data as available. Close removes this handler so the monitor stops
        // referencing this source.
        _performanceMonitor.SampleAdded += OnPerformanceMonitorSampleAdded;

    }

    #endregion

    #region Overrides

    public override void Close()
    {
        base.Close();

        _performanceMonitor.SampleAdded -= OnPerformanceMonitorSampleAdded;
    }

    /// <inheritdoc/>
    public override string Target { get { return ResourceStringDecoder.GetString(-1797221929); } }

    /// <inheritdoc/>
    /// <remarks>
    /// This data source receives data from a monitoring component, so no address is used.
    /// </remarks>
    public override string? Address { get { return null; } }

    /// <inheritdoc/>
    public override bool TryGetData(out ClientCommandData data)
    {
        // A positive NextDataTime only produces a warning; data is still built and returned.
        if (NextDataTime > TimeSpan.Zero)
            Log.Warn(ResourceStringDecoder.GetString(-1797219139), new object[] { NextDataTime });

        // The flag is cleared before building, so samples arriving during the send set it again
        // through the handler.
        UpdateHasData(false);

        // A new command is made for each send and kept until an outcome callback, so the result
        // goes to the same command.
        _packetConverter = new CounterDataCommand(_performanceMonitor, 100);

        data = _packetConverter.GetData();

        return true;
    }

    /// <inheritdoc/>
    public override void DataProcessed(ClientCommandResult data)
    {
        Assumes.NotNull(_packetConverter);

        _packetConverter.ProcessResult(data);

        ClearPacketConverter();
    }

    /// <inheritdoc/>
    public override Type GetResultType()
    {
        Assumes.NotNull(_packetConverter);

        return _packetConverter.GetResultType();
    }

    /// <inheritdoc/>
    public override void DataSendingFailed(SendingFailedException exception)
    {
        Assumes.NotNull(_packetConverter);

        Requires.NotNull(exception, ResourceStringDecoder.GetString(-1797219457));

        ClearPacketConverter();
    }

    /// <inheritdoc/>
    public override void DataProcessingFailed(TargetException exception)
    {
        Assumes.NotNull(_packetConverter);

        Requires.NotNull(exception, ResourceStringDecoder.GetString(-1797219457));

        // Counters are cleared through the command before ClearPacketConverter recomputes the
        // flag.
        CleanUpCounters();
        ClearPacketConverter();
    }

    #endregion

    #region Helpers

    private static bool HasPerformanceData(IPerformanceMonitor performanceMonitor)
    {
        // Returns false when the monitor has no counters or none holds a data point.
        return performanceMonitor.GetCounterData().Any(d => d.Data.Any());
    }

    private void OnPerformanceMonitorSampleAdded(ICounterDefinition counterDefinition, ICounterSample sample)
    {
        UpdateHasData(true);
    }

    private void CleanUpCounters()
    {
        // Callers check _packetConverter for null first, as DataProcessingFailed does.
        _packetConverter!.ClearCounters();
    }

    private void ClearPacketConverter()
    {
        // If some counter still has data after a send, the flag stays true and the source stays
        // ready.
        UpdateHasData(HasPerformanceData(_performanceMonitor));
        _packetConverter = null;
    }

    #endregion

}

/*
 * Sends collected statistics samples through a StatisticsCommand on a delayed schedule. The first
 * send waits a random 30–149 seconds, chosen once when the type is initialized, with a one-minute
 * interval after that. The initial HasData is whether any statistics entry already holds samples.
 * SampleAdded raises HasData, and Close unsubscribes.
 */
using System;
using System.Linq;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.StatisticsSystem;

internal sealed class StatisticsDataSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{
	private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
	private static readonly TimeSpan InitialDelay = TimeSpan.FromSeconds(new Random().Next(30, 150));

	private StatisticsCommand command;
	private readonly IStatisticsManager statisticsManager;

	public StatisticsDataSource(ILoggerFactory loggerFactory, IStatisticsManager statisticsManager) :
		base(loggerFactory.Create(StatisticsTarget.TargetName), StatisticsTarget.TargetName, new DelayStrategy(InitialDelay, StatisticsDataSource.Interval, TimeSpan.Zero, false), StatisticsDataSource.HasSampleData(statisticsManager))
	{
		Requires.NotNull(loggerFactory, nameof(loggerFactory));
		Requires.NotNull(statisticsManager, nameof(statisticsManager));

		this.statisticsManager = statisticsManager;
		this.statisticsManager.SampleAdded += this.OnSampleAdded;
	}

	public override void Close()
	{
		base.Close();
		this.statisticsManager.SampleAdded -= this.OnSampleAdded;
	}

	public override string Target => StatisticsCommand.CommandName;

	public override string Address => null;

	public override bool TryGetData(out ClientCommandData data)
	{
		Assumes.True(this.HasData, "The 'TryGetData' method called when 'HasData' is false.");

		// HasData is lowered before the command is built, so samples added afterwards raise it
		// again through OnSampleAdded.
		this.UpdateHasData(false);

		this.command = new StatisticsCommand(this.statisticsManager);
		data = this.command.GetData();
		return true;
	}

	public override void DataProcessed(ClientCommandResult result)
	{
		Assumes.NotNull(this.command);

		this.command.ProcessResult(result);
		this.ResetCommand();
	}

	public override Type GetResultType()
	{
		Assumes.NotNull(this.command);
		return this.command.GetResultType();
	}

	public override void DataSendingFailed(SendingFailedException exception)
	{
		Assumes.NotNull(this.command);
		Requires.NotNull(exception, nameof(exception));

		this.ResetCommand();
	}

	public override void DataProcessingFailed(TargetException exception)
	{
		Assumes.NotNull(this.command);
		Requires.NotNull(exception, nameof(exception));

		// A processing failure drops the samples this command sent so they aren't resent, whereas
		// a sending failure only resets and keeps them.
		this.DiscardSentSamples();
		this.ResetCommand();
	}

	private static bool HasSampleData(IStatisticsManager statisticsManager)
	{
		// True when any entry's sample array is non-empty; no entries, or only empty arrays, mean
		// there is nothing to send.
		return statisticsManager.GetData().Any(data => ArrayChecks.IsNotEmpty(data.GetData<object>()));
	}

	private void OnSampleAdded(IStatisticsManager manager)
	{
		this.UpdateHasData(true);
	}

	private void DiscardSentSamples()
	{
		this.command.ClearSentSamples();
	}

	private void ResetCommand()
	{
		// HasData is recomputed from the samples still held after a reply or failure, before the
		// command is released.
		this.UpdateHasData(HasSampleData(this.statisticsManager));
		this.command = null;
	}
}

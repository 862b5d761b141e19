/*
 * Keeps the local clock aligned with a remote time service by sending the current UTC time and
 * applying the time in the reply. Data is available from the start, after a random 30–149 second
 * delay. Every reply or failure makes data available again, so the exchange repeats on the delay
 * schedule.
 */
using System;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using GarmeVan.Remote.Client;

internal sealed class SystemTimeSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{
	private static readonly TimeSpan InitialDelay = TimeSpan.FromSeconds(new Random().Next(30, 150));

	private readonly IOsHelper osHelper;

	public SystemTimeSource(ILoggerFactory loggerFactory, IOsHelper osHelper) :
		base(loggerFactory.Create(SystemClockTarget.TargetName), SystemClockTarget.TargetName, new DelayStrategy(InitialDelay, TimeSpan.FromMinutes(5), TimeSpan.Zero, true), true)
	{
		Requires.NotNull(osHelper, nameof(osHelper));

		this.osHelper = osHelper;
	}

	public override string Target => SystemClockTarget.TargetName;

	public override string Address => null;

	public override bool TryGetData(out ClientCommandData data)
	{
		// HasData stays lowered until a reply or a failure restores it.
		this.UpdateHasData(false);
		data = new ClientCommandData(this.Target, DateTimeOffset.UtcNow);
		return true;
	}

	public override void DataProcessed(ClientCommandResult result)
	{
		Requires.Argument(result is TimeSyncResult, nameof(result), "A type of the 'result' parameter mismatches 'GetResultType' method result.");

		var timeSyncResult = (TimeSyncResult)result;

		// The next round waits the server's interval but never less than 120 seconds: 60 gives
		// 120, and 600 gives 600.
		this.SetDelaying(TimeSpan.FromSeconds(Math.Max(120, timeSyncResult.IntervalInSeconds)));

		if (timeSyncResult.CurrentTimeUtc != null)
		{
			this.Log.Debug("Received time from remote service: {0}", timeSyncResult.CurrentTimeUtc.Value);

			try
			{
				var time = timeSyncResult.CurrentTimeUtc.Value.UtcDateTime;
				// The clock is changed only when the drift exceeds one minute. Any failure,
				// including a false return from SetSystemTime, is only logged at debug level.
				if (Math.Abs((time - DateTime.UtcNow).Ticks) > TimeSpan.FromMinutes(1).Ticks)
				{
					if (!this.osHelper.SetSystemTime(timeSyncResult.CurrentTimeUtc.Value))
						throw new Exception("System call SetSystemTime returned FALSE");

					this.Log.Debug("Successfully set the system clock to {0}", time);
				}
			}
			catch (Exception e)
			{
				this.Log.Debug(e, "Failed to set the system clock. Error: '{0}'", e.Message);
			}
		}

		this.UpdateHasData(true);
	}

	public override void DataProcessingFailed(TargetException exception)
	{
		this.UpdateHasData(true);
	}

	public override void DataSendingFailed(SendingFailedException exception)
	{
		this.UpdateHasData(true);
	}

	public override Type GetResultType()
	{
		return typeof(TimeSyncResult);
	}
}

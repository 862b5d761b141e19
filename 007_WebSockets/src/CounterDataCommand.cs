using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// One packet of performance samples (at most the given count) for WebSocketCommandDataSource; the server answers a count.
/// </summary>
internal sealed class CounterDataCommand : ClientCommandBase
{
	private readonly IPerformanceMonitor m_monitor;
	private readonly int m_maxSamples;
	private List<CounterData> m_packet;

	public CounterDataCommand (IPerformanceMonitor monitor, int maxSamples)
		: base (nameof (CounterDataCommand), 1)
	{
		Requires.NotNull (monitor, nameof (monitor));
		m_monitor = monitor;
		m_maxSamples = maxSamples;
	}

	public override ClientCommandData GetData ()
	{
		int left = m_maxSamples;
		m_packet = new List<CounterData> ();
		foreach (ICounterData counter in m_monitor.GetCounterData ())
		{
			CounterValue[] values = counter.Data.Take (left).Select (s => new CounterValue { TimeStamp = new DateTimeOffset (s.TimeStampUtc, TimeSpan.Zero), Value = s.Value }).ToArray ();
			if (values.Length == 0)
				continue;

			m_packet.Add (new CounterData
			{
				CounterDefinition = new CounterDefinition { CategoryName = counter.Definition.CategoryName, CounterName = counter.Definition.CounterName, InstanceName = counter.Definition.InstanceName },
				Data = values
			});
			left -= values.Length;
			if (left <= 0)
				break;
		}

		return new ClientCommandData (Name, m_packet.ToArray ());
	}

	public override Type GetResultType () => typeof (CountClientCommandResult);

	/// <summary>
	/// Drops the samples of this packet (the monitor keeps its own bounded history).
	/// </summary>
	public void ClearCounters ()
	{
		m_packet = null;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft;

using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.PerformanceSystem;

using GarmeVan.Remote.Client;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;
using Config = Dralevio.Longinus.Client.PerformanceSystem.k_CounterDefinition;

internal sealed class PerformanceCountersCommand : ClientCommandBase
{
	#region Constructors Declaration

	public PerformanceCountersCommand (IPerformanceMonitor monitor, IAppTracker appTracker)
		: base (PerformanceCommandName, 1)
	{
		Requires.NotNull (monitor, nameof (monitor));
		Requires.NotNull (appTracker, nameof (appTracker));

		m_monitor = monitor;
		m_appTracker = appTracker;
	}

	#endregion


	#region ClientCommandBase (overrides)

	public override ClientCommandData GetData () => new (PerformanceCommandName);

	public override Type GetResultType () => typeof (PerformanceDataDefinitionResult);

	public override void ProcessResult (ClientCommandResult result)
	{
		Requires.NotNull (result, nameof (result));

		PerformanceDataDefinitionResult pdResult = (PerformanceDataDefinitionResult) result;


		var configs = new List<ICounterDefinition> (pdResult.Definitions.Count ());
		foreach (Definition def in pdResult.Definitions)
		{
			var packet_defn = new Config (def.CategoryName, def.CounterName, def.InstanceName ?? string.Empty, def.QueryInterval);
			ICounterDefinition? config = PatchCounterDefinition (packet_defn);

			if (config != null)
			{
				configs.Add (config);
			}
		}

		m_monitor.Counters = configs.ToArray ();

		SetCompleted (true);
	}

	#endregion


	#region Private Methods Declaration

	private ICounterDefinition? PatchCounterDefinition (ICounterDefinition counter)
	{
		if (m_appTracker == null || counter.CategoryName != Names.InstrumentationCategoryName)
		{
			return counter;
		}

		if (!Config.IsMonitoredAppInstanceName (counter.InstanceName, out int hookId))
		{
			return counter;
		}

		try
		{
			k_ApplicationConfiguration? appConfig = m_appTracker.All.ElementAtOrDefault (hookId);
			return appConfig == null ? null : Config.CloneInstance (counter, appConfig.UniqueName);
		}
		catch
		{
			return null;
		}
	}

	#endregion


	#region Instance Variables Declaration

	private readonly IPerformanceMonitor m_monitor;
	private readonly IAppTracker m_appTracker;

	#endregion


	#region Class Variables Declaration

	public static readonly string PerformanceCommandName = Names.PerformanceCommandName;

	#endregion


	#region Nested Types

	private class PerformanceDataDefinitionResult : ClientCommandResult
	{
		public IEnumerable<Definition> Definitions { get; set; }
	}

	private class Definition
	{
		public string CategoryName { get; set; }
		public string CounterName { get; set; }
		public string InstanceName { get; set; }

		public TimeSpan QueryInterval
		{
			get
			{
				return TimeSpan.FromSeconds (QueryIntervalInSeconds);
			}
		}

		public long QueryIntervalInSeconds { get; set; }
	}
	#endregion
}

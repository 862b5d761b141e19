using System;
using Microsoft;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Asks the server for the statistics streams to record and defines them in the statistics manager.
/// </summary>
internal sealed class StatisticsDefinitionsCommand : ClientCommandBase
{
	public static readonly string avl = "StatisticsDefinitions";

	private readonly IStatisticsManager statisticsManager;

	public StatisticsDefinitionsCommand(IStatisticsManager statisticsManager)
		: base(avl, 1)
	{
		Requires.NotNull(statisticsManager, nameof(statisticsManager));
		this.statisticsManager = statisticsManager;
	}

	public override ClientCommandData GetData() => new ClientCommandData(avl);

	public override Type GetResultType() => typeof(StatisticDataDefinitionResult);

	public override void ProcessResult(ClientCommandResult result)
	{
		foreach (StreamDefinition definition in ((StatisticDataDefinitionResult)result).Definitions ?? Array.Empty<StreamDefinition>())
		{
			if (!this.statisticsManager.ContainsDefinition(definition.Name))
				this.statisticsManager.AddDefinition(new k_StreamDefinition { Name = definition.Name, ValueType = definition.ValueType });
		}

		this.SetCompleted(true);
	}
}

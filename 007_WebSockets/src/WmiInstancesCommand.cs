using System;
using System.Collections.Generic;

using Microsoft;

using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class WmiInstancesCommand : ClientCommandBase
{
	private readonly WmiResult m_info;

	public WmiInstancesCommand (string jobId, IEnumerable<GarmeVan.Remote.Client.Instrumentation.WmiInstanceData> instances)
		: base (WmiInstancesCommand.WmiCommandName, 1)
	{
		m_info = new WmiResult
		{
			JobIdx = jobId,
			Instances = instances
		};
	}

	public static string WmiCommandName = Names.WmiCommandName;

	public override ClientCommandData GetData ()
	{
		var retVal = new ClientCommandData (WmiCommandName);
		retVal.AddDataElement (m_info);

		return retVal;
	}

	public override Type GetResultType ()
	{
		return typeof (CountClientCommandResult);
	}

	public override void ProcessResult (ClientCommandResult result)
	{
		SetCompleted (true);

		Requires.NotNull (result, nameof (result));

		_ = (CountClientCommandResult) result;
	}
}

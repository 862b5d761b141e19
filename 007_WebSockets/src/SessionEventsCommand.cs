using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft;

using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class SessionEventsCommand : ClientCommandBase
{
	public SessionEventsCommand (IEnumerable<k_SessionEventInfo> events)
		: base (SessionEventsCommandName, 1)
	{
		Requires.NotNull (events, nameof (events));

		m_events = events;
	}

	public static string SessionEventsCommandName = Names.SessionEventCommandName;

	internal IEnumerable<k_SessionEventInfo> GetSessionEvents () => m_events;

	public override ClientCommandData GetData ()
	{
		var events = m_events.Select (
			    a => new SessionEvent { Source = a.Source, Type = a.Event.ToString (), Time = a.Created})
			.ToList ();

		var retVal = new ClientCommandData (SessionEventsCommandName);
		retVal.AddDataElement (events);

		return retVal;
	}

	public override Type GetResultType ()
	{
		return typeof (CountClientCommandResult);
	}

	public override void ProcessResult (ClientCommandResult result)
	{
		Requires.NotNull (result, nameof (result));

		_ = (CountClientCommandResult) result;

		SetCompleted (true);
	}

	private readonly IEnumerable<k_SessionEventInfo> m_events;
}

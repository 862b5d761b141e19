/*
 * Converts log messages into LogMessage records addressed to the log-message target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

internal sealed class LogMessagesCommand : ClientCommandBase
{
	private readonly IEnumerable<LogMessage> messages;

	public LogMessagesCommand(IEnumerable<ILogMessage> logMessages) :
		base(LogMessageTarget.NameConstant, 1)
	{
		Requires.NotNull(logMessages, nameof(logMessages));

		// Select is deferred, so the source is enumerated and the records rebuilt each time
		// messages is enumerated, such as when the payload is serialized. Time takes its offset
		// from LocalTime's Kind, and null Parameters stay null.
		messages = logMessages.Select(message => new LogMessage
		{
			Facility = message.Facility,
			Level = message.Level,
			Text = message.Text,
			Time = new DateTimeOffset(message.LocalTime),
			Type = message.Type,
			Parameters = message.Parameters == null ? null : message.Parameters.ToArray(),
		});
	}

	public override ClientCommandData GetData()
	{
		return new ClientCommandData(LogMessageTarget.NameConstant, this.messages);
	}

	public override Type GetResultType()
	{
		return typeof(LogMessageCommandResult);
	}
}

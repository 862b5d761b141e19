using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft;

using Dralevio.Common.LogMessages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class LogMessageDataSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{
	#region Constructors Declaration

	public LogMessageDataSource (ILoggerFactory logger, ILogManager logManager, ILogFilter clientParameters)
		: base (
			logger.Create(Names.Sources_SendLogger),
			Names.Sources_SendLogger,
			new DelayStrategy (deviationOffset, minDelay, delayOffset),
			IsThereNewLogMessages (logManager, clientParameters.GetFilter ()))
	{
		Requires.NotNull (logger, nameof (logger));
		Requires.NotNull (logManager, nameof (logManager));
		Requires.NotNull (clientParameters, nameof (clientParameters));

		m_logManager = logManager;
		m_clientParameters = clientParameters;

		m_logManager.MessageWritten += OnMessageWritten;
	}

	#endregion


	#region DelayedDataSource (overrides)

	public override void Close ()
	{
		base.Close ();

		m_logManager.MessageWritten -= OnMessageWritten;
	}

	#endregion


	#region TargetedDataSource

	#region Target (overrides)

	public override string Target => Names.VortexName;

	#endregion


	#region Address (overrides)

	public override string Address => null;

	#endregion

	#endregion


	#region DataSourceBase

	#region TryGetData (overrides)

	public override bool TryGetData (out ClientCommandData data)
	{
		// Reset HasData flag
		UpdateHasData (false);

		Predicate<ILogMessage>? filter = m_clientParameters.GetFilter ();
		IEnumerable<ILogMessage> messages = m_logManager.GetMessages (m_clientParameters.GetMaxEntries (), null, true, out m_from, out m_to);
		if (filter != null)
		{
			messages = messages.Where (x => filter (x)).ToArray ();
		}

		m_command = new LogMessagesCommand (messages);
		data = m_command.GetData ();

		SetDelaying (minDelay); // Reset delay

		return true;
	}

	#endregion


	#region DataProcessed (overrides)

	public override void DataProcessed (ClientCommandResult result)
	{
		Assumes.NotNull (m_command);

		m_command.ProcessResult (result);
		m_logManager.DeleteMessages (m_from ?? -1, m_to ?? -1);

		LogMessageCommandResult messageResult = (LogMessageCommandResult) result;
		if (messageResult.NextPacketDelayInMinutes > 0)
		{
			SetDelaying (TimeSpan.FromMinutes (messageResult.NextPacketDelayInMinutes));
		}

		UpdateClientConfiguration (messageResult);

		m_logManager.LimitMessagesTo (
			m_clientParameters.GetMaxTotalSize (),
			Math.Min (m_clientParameters.GetMaxTotalSize () / 10 + 1, 1000/*messages count*/));

		UpdateStatus ();
	}

	private void UpdateClientConfiguration (LogMessageCommandResult result)
	{
		m_clientParameters.Configure (Math.Min (result.MaxMessagesInPacket, 200),
			result.MaxStoredMessages, result.IgnoredFacilities, result.IgnoredLevels);
	}

	#endregion


	#region DataProcessingFailed (overrides)

	public override void DataProcessingFailed (TargetException exception)
	{
		Assumes.NotNull (m_command);

		Requires.NotNull (exception, nameof (exception));

		UpdateStatus ();
	}

	#endregion


	#region DataSendingFailed (overrides)

	public override void DataSendingFailed (SendingFailedException exception)
	{
		Assumes.NotNull (m_command);

		Requires.NotNull (exception, nameof (exception));

		UpdateStatus ();
	}

	#endregion


	#region GetResultType (overrides)

	public override Type GetResultType ()
	{
		Assumes.NotNull (m_command);

		return m_command.GetResultType ();
	}

	#endregion

	#endregion


	#region Private Methods Declaration

	private static bool IsThereNewLogMessages (ILogManager logManager, Predicate<ILogMessage> filter)
	{
		return logManager.GetMessages (1, filter, false, out _, out _).Any ();
	}

	private void OnMessageWritten (ILogMessage message)
	{
		UpdateHasData (true);
	}

	private void UpdateStatus ()
	{
		UpdateHasData (
			IsThereNewLogMessages (m_logManager, m_clientParameters.GetFilter ()));

		m_command = null;
	}

	#endregion


	#region Instance Variables Declaration

	private IWebSocketClientCommand m_command;
	private readonly ILogManager m_logManager;
	private long? m_from;
	private long? m_to;
	private readonly ILogFilter m_clientParameters;

	#endregion


	#region Class Variables Declaration

	private static readonly TimeSpan minDelay = TimeSpan.FromMinutes (1);
	private static readonly TimeSpan delayOffset = TimeSpan.FromSeconds (5);
	private static readonly TimeSpan deviationOffset = TimeSpan.FromSeconds (new Random ().Next (30, 150));

	#endregion
}

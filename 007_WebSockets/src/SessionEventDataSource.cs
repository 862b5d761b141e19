/*
 * Feeds stored session events to the sending framework in batches of at most 50. HasData mirrors
 * whether the storage holds any event, and new items raise it through the ItemAdded subscription,
 * which Close removes. Events leave storage only after a processed reply, so on a sending or
 * processing failure the same events stay queued and are offered again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

internal sealed class SessionEventDataSource : DataSourceBase<ClientCommandData, ClientCommandResult>
{
	private SessionEventsCommand command;
	private readonly SessionEventStorage eventStorage;

	public SessionEventDataSource(ILoggerFactory loggerFactory, SessionEventStorage eventStorage) :
		base(loggerFactory.Create(EventLodTarget.TargetName), EventLodTarget.TargetAddress)
	{
		Requires.NotNull(loggerFactory, nameof(loggerFactory));
		Requires.NotNull(eventStorage, nameof(eventStorage));

		this.eventStorage = eventStorage;
		this.eventStorage.ItemAdded += this.OnItemAdded;
	}

	public override void Close()
	{
		base.Close();
		this.eventStorage.ItemAdded -= this.OnItemAdded;
	}

	public override bool HasData
	{
		get
		{
			k_SessionEventInfo eventInfo;
			return this.eventStorage.TryGetFirst(out eventInfo);
		}
	}

	public override string Target => SessionEventsCommand.SessionEventsCommandName;

	public override string Address => null;

	public override bool TryGetData(out ClientCommandData data)
	{
		Assumes.True(this.HasData, "The 'TryGetData' method called when 'HasData' is false.");

		// TryGetFirst takes up to 50 events without removing them; with 120 stored, three
		// successful sends of 50, 50 and 20 drain the storage.
		var list = new List<k_SessionEventInfo>(50);
		if (this.eventStorage.TryGetFirst(50, out var range))
			list.AddRange(range);

		this.command = new SessionEventsCommand(list);
		data = this.command.GetData();
		return true;
	}

	public override void DataProcessed(ClientCommandResult result)
	{
		Assumes.NotNull(this.command);

		this.command.ProcessResult(result);
		// Removes exactly the events this command carried, so items added while the send was in
		// flight remain queued.
		this.eventStorage.Remove(this.command.GetSessionEvents());

		this.ResetCommand();
	}

	public override void DataProcessingFailed(TargetException exception)
	{
		Assumes.NotNull(this.command);
		Requires.NotNull(exception, nameof(exception));

		this.ResetCommand();
	}

	public override void DataSendingFailed(SendingFailedException exception)
	{
		Assumes.NotNull(this.command);
		Requires.NotNull(exception, nameof(exception));

		this.ResetCommand();
	}

	public override Type GetResultType()
	{
		Assumes.NotNull(this.command);
		return this.command.GetResultType();
	}

	private Task OnItemAdded(object _, Dralevio.Common.EventArgs<k_SessionEventInfo> __)
	{
		this.UpdateHasData(true);
		return Task.CompletedTask;
	}

	private void ResetCommand()
	{
		this.command = null;
		// Clearing the command and then recomputing HasData keeps the source offering data while
		// any event remains.
		this.UpdateHasData(this.HasData);
	}
}

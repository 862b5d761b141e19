using System;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

/// <summary>
/// Sends the queued commands one by one; a command is removed once it is completed or has failed.
/// </summary>
internal sealed class ClientCommandDataSource : DataSourceBase<ClientCommandData, ClientCommandResult>
{
	private readonly ClientStorageBase<IClientCommand> commandStorage;
	private IWebSocketClientCommand command;

	public ClientCommandDataSource(ILoggerFactory loggerFactory, ClientStorageBase<IClientCommand> commandStorage)
		: base(loggerFactory.Create(nameof(ClientCommandDataSource)), nameof(ClientCommandDataSource))
	{
		Requires.NotNull(commandStorage, nameof(commandStorage));

		this.commandStorage = commandStorage;
		this.commandStorage.ItemAdded += this.OnItemAdded;
	}

	public override bool HasData => this.commandStorage.TryGetFirst(out IClientCommand first) && first is IWebSocketClientCommand;

	public override string Target => this.Current.Name;

	public override string Address => null;

	private IWebSocketClientCommand Current
	{
		get
		{
			this.commandStorage.TryGetFirst(out IClientCommand first);
			return this.command ??= (IWebSocketClientCommand)first;
		}
	}

	public override bool TryGetData(out ClientCommandData data)
	{
		Assumes.True(this.HasData, "The 'TryGetData' method called when 'HasData' is false.");
		data = this.Current.GetData();
		return true;
	}

	public override void DataProcessed(ClientCommandResult result)
	{
		this.Current.ProcessResult(result);
		if (this.command.IsCompleted)
			this.Done();
	}

	public override void DataProcessingFailed(TargetException exception)
	{
		Log.Info(exception, "Command {command} failed on the server: {message}", this.command, exception.Message);
		this.Done();
	}

	public override void DataSendingFailed(SendingFailedException exception)
	{
		Log.Info(exception, "Command {command} could not be sent: {message}", this.command, exception.Message);
		this.Done();
	}

	public override Type GetResultType() => this.Current.GetResultType();

	public override void Close()
	{
		base.Close();
		this.commandStorage.ItemAdded -= this.OnItemAdded;
	}

	private void Done()
	{
		this.commandStorage.Remove(this.command);
		this.command.Dispose();
		this.command = null;
		this.UpdateHasData(this.HasData);
	}

	private Task OnItemAdded(object _, Dralevio.Common.EventArgs<IClientCommand> __)
	{
		this.UpdateHasData(this.HasData);
		return Task.CompletedTask;
	}
}

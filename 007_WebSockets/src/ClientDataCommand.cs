/*
 * Wraps an identifier and a byte payload as a client command that sends both unchanged and expects
 * a plain ClientCommandResult back.
 */
using System;
using Microsoft;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

internal sealed class ClientDataCommand : ClientCommandBase
{
	private byte[] data;
	private Guid id;

	public ClientDataCommand(Guid id, byte[] data)
		: base(ResourceStringDecoder.GetString(-1797219591), 1)
	{
		// Only data is checked for null. A Guid cannot be null, and Guid.Empty is accepted.
		Requires.NotNull(data, ResourceStringDecoder.GetString(-1797219695));

		this.id		= id;
		this.data	= data;
	}

	///<inheritdoc/>
	public override ClientCommandData GetData()
	{
		return new ClientCommandData(ResourceStringDecoder.GetString(-1797219591), this.id, this.data);
	}

	///<inheritdoc/>
	public override Type GetResultType()
	{
		return typeof(ClientCommandResult);
	}
}

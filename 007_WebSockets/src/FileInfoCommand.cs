/*
 * Wraps one non-null SerializableFileInfo as the single data element of a FileInfo command, and
 * GetResultType names the base ClientCommandResult as the reply type.
 */
using System;
using Microsoft;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

internal sealed class FileInfoCommand : ClientCommandBase
{
	public static readonly string CommandName = "FileInfo";

	private readonly SerializableFileInfo fileInfo;

	public FileInfoCommand(SerializableFileInfo fileInfo) :
		base(CommandName, 1)
	{
		Requires.NotNull(fileInfo, nameof(fileInfo));

		this.fileInfo = fileInfo;
	}

	public override ClientCommandData GetData()
	{
		var data = new ClientCommandData(CommandName);
		data.AddDataElement(this.fileInfo);
		return data;
	}

	public override Type GetResultType()
	{
		return typeof(ClientCommandResult);
	}
}

using System;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

/// <summary>
/// Tells the server which jobs this client runs (first command of each connection).
/// </summary>
internal sealed class ConfigCommand : ClientCommandBase
{
	public static readonly string avg = "Config";

	private readonly string[] supportedJobs;

	public ConfigCommand(string[] supportedJobs)
		: base(avg, 1)
	{
		this.supportedJobs = supportedJobs ?? Array.Empty<string>();
	}

	public override ClientCommandData GetData() => new ClientCommandData(avg, new Config { SupportedJobs = this.supportedJobs });

	public override Type GetResultType() => typeof(EmptyClientCommandResult);
}

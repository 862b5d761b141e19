/*
 * Result type that carries no data beyond the base class.
 */
using ClientCommandResult = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.ClientCommandResult;

internal sealed class EmptyClientCommandResult : ClientCommandResult
{
}

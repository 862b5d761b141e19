/*
 * Base type for every command result read from a JSON-RPC response.
 */
using Dralevio.Framework.JsonRpc;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  public class ClientCommandResult : ResponseResult
  {
    public ClientCommandResult()
    {

    }
  }

}

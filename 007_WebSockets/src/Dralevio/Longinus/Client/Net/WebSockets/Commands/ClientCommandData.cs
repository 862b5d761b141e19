/*
 * Wraps a description and an item array in an ArrayDataCollector for client command payloads.
 */
#region Imports

using Dralevio.Framework.JsonRpc;

#endregion

namespace Dralevio.Longinus.Client.Net.WebSockets.Commands
{
  public class ClientCommandData : ArrayDataCollector
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ClientCommandData(string description, params object[] items)
      : base(description, items)
    {
    }
  }
}

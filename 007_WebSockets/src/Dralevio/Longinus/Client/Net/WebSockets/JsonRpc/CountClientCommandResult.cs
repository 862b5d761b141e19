/*
 * Result holding one count; without a JsonProperty, Newtonsoft matches Count by name, ignoring
 * case.
 */
namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  public class CountClientCommandResult : ClientCommandResult
  {
    public CountClientCommandResult()
    {

    }

    #region Public properties

    public int Count { get; set; }

    #endregion
  }
}

namespace Dralevio.Longinus.Client.Net.Components.Diagnostics
{
  /// <summary>
  /// Logger names of the client's components.
  /// </summary>
  public static class MonX
  {
    public static class Diagnostics
    {
      public static class IDs
      {
        public static class Components
        {
          public const string I_JsonRpcEndpoint = "JsonRpcEndpoint";
        }
      }
    }
  }
}

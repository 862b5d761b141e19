/*
 * Exposes an integer ClientId for implementers that carry a client identifier.
 */
namespace Dralevio.Framework.Net.Hubs {
  public interface IIdentifable {
    int ClientId { get; }
  }
}

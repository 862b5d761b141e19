/*
 * A client that can be closed asynchronously and raises ConnectionClosedAsync with itself.
 */
using System;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Hubs {
  public interface IHubClient {
    event Func<IHubClient, Task> ConnectionClosedAsync;

    Task CloseAsync();
  }

}

/*
 * Closes asynchronously and raises ClosedAsync with ClosedEventArgs; it is also disposable
 * asynchronously.
 */
namespace Dralevio.Framework.Net.Hubs {
  using System;
  using System.Threading.Tasks;


  public interface ICloseStateController : IDisposableAsync {
    event Func<ClosedEventArgs, Task> ClosedAsync;

    Task CloseAsync();
  }
}

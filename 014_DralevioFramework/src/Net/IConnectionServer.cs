using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net {
  // A server that accepts connections and is started/stopped both as IAsyncProcessor and IProcessor.
  public interface IConnectionServer<TConnection> : IConnectionSource<TConnection>, IAsyncProcessor, IProcessor where TConnection : class {
    new bool IsRunning { get; }
  }
}

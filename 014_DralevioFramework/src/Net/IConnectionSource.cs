/*
 * Raises ConnectionAcceptedAsync for accepted connections of a reference type.
 */
using System;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net {
  public interface IConnectionSource<TConnection> where TConnection : class {
    event Func<ConnectionAcceptedEventArgs<TConnection>, Task> ConnectionAcceptedAsync;
  }
}

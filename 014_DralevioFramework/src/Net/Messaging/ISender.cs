/*
 * Sends a single message or a sequence asynchronously; IsActive tells whether the sender is
 * active.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dralevio.Framework.Net.Messaging {
  using System.Threading.Tasks;
  using Dralevio.Framework.Diagnostic;

  public interface ISender<T> {
    bool IsActive { get; }

    Task SendAsync(T message);

    Task SendAsync(IEnumerable<T> messages);
  }
}

/*
 * Lets an object be released by awaiting the Task that DisposeAsync returns.
 */
using System.Threading.Tasks;

namespace Dralevio.Framework {
  public interface IDisposableAsync {
    Task DisposeAsync();
  }
}

/*
 * Exposes one flag telling whether the implementer may be blocked at the moment.
 */
namespace Dralevio.Framework.Net.DataSources {
  public interface IBlockable {
    bool CanBeBlockedNow { get; }
  }
}

/*
 * Something that can be switched on and off and reports its current state.
 */
using Dralevio.Common;

namespace Dralevio.Common.Components
{
  public interface IActivatable
  {
    bool IsActive { get; }

    void Activate();
    void Deactivate();
  }
}

/*
 * Adjusts send timing: forces sending after a delay and sets the base delay and the data state.
 */
using System;

namespace Dralevio.Framework.Net.DataSources {
  public interface IDataSourceDelay {
    void ForceSending(TimeSpan afterDelay);

    TimeSpan MinTimeUntilNextPacket { get; }

    void SetDataState(bool hasData);

    void SetBaseDelaying(TimeSpan delaying);
  }
}

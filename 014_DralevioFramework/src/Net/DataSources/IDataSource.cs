/*
 * Describes a named source that raises Changed with itself, exposes timing, data availability,
 * target and address, and receives send and processing failures.
 */
using System;

namespace Dralevio.Framework.Net.DataSources {
  using Dralevio.Framework.Diagnostic;

  public interface IDataSource : IDisposable {
    event Action<IDataSource> Changed;

    string Name { get; }

    TimeSpan NextDataTime { get; }

    bool HasData { get; }

    string Target { get; }

    string Address { get; }

    Type GetResultType();

    void DataSendingFailed(SendingFailedException ex);

    void DataProcessingFailed(TargetException ex);
  }
}

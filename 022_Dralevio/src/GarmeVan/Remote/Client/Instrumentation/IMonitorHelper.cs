/*
 * Declares one method returning an enumeration of MonitorInfo records.
 */
using System.Collections.Generic;

namespace GarmeVan.Remote.Client.Instrumentation;

public interface IMonitorHelper
{
  IEnumerable<MonitorInfo> GetMonitorInfo();
}

using System.Collections.Generic;

namespace GarmeVan.Remote.Client.Instrumentation;

/// <summary>
/// Runs WMI queries on the host.
/// </summary>
public interface IWmiHelper
{
  IEnumerable<WmiInstanceData> ExecuteQuery(string scope, string queryString, int maxInstanceCount);
}

using System;
using System.Collections.Generic;

using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client;

/// <summary>
/// Keeps the monitored applications (in the order they were added: the position is the hook id) and the
/// time each one last reported that it runs.
/// </summary>
public interface IAppTracker
{
  IEnumerable<k_ApplicationConfiguration> All { get; }

  void Add(k_ApplicationConfiguration application);

  void Remove(k_ApplicationConfiguration application);

  IEnumerable<k_ApplicationConfiguration> GetAllInfos();

  DateTime? GetRunningStateStamp(string applicationName);

  void NotifyRunningState(string applicationName);

  void RemoveRunningState(string applicationName);
}

using System;
using System.Collections.Generic;
using System.Linq;

using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client;

/// <summary>
/// The monitored applications in the order they were added (the position is the hook id) and, by unique name, the time
/// (UTC) each one last reported that it runs.
/// </summary>
public class k_AppTracker : IAppTracker
{
  private readonly List<k_ApplicationConfiguration> mk_Apps = new List<k_ApplicationConfiguration>();
  private readonly Dictionary<string, DateTime> mk_RunningStamps = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

  public IEnumerable<k_ApplicationConfiguration> All => GetAllInfos();

  public void Add(k_ApplicationConfiguration application)
  {
    lock (mk_Apps)
      mk_Apps.Add(application);
  }

  public void Remove(k_ApplicationConfiguration application)
  {
    lock (mk_Apps)
      mk_Apps.Remove(application);
  }

  public IEnumerable<k_ApplicationConfiguration> GetAllInfos()
  {
    lock (mk_Apps)
      return mk_Apps.ToArray();
  }

  public DateTime? GetRunningStateStamp(string applicationName)
  {
    lock (mk_RunningStamps)
      return mk_RunningStamps.TryGetValue(applicationName, out var lr_Stamp) ? lr_Stamp : (DateTime?)null;
  }

  public void NotifyRunningState(string applicationName)
  {
    lock (mk_RunningStamps)
      mk_RunningStamps[applicationName] = DateTime.UtcNow;
  }

  public void RemoveRunningState(string applicationName)
  {
    lock (mk_RunningStamps)
      mk_RunningStamps.Remove(applicationName);
  }
}

/*
 * Keeps an in-memory list of automations behind one lock and rejects duplicates when adding. Reads
 * return snapshot arrays, so callers can iterate without holding the lock. URL lookups first parse
 * the string as an absolute URI, then keep only the automations whose IsMatching accepts it.
 */
using GarmeVan.Modules.Contracts.WebPageAutomations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.WebPageAutomations
{
  public class WebPageAutomations : IWebPageAutomations, IDisposable
  {
    private readonly List<Automation> automations = new List<Automation>();
    private readonly object lockObject = new object();

    public void Dispose()
    {
    }

    public Automation[] All
    {
      get
      {
        lock (lockObject)
          return automations.ToArray();
      }
    }

    public void AddAutomation(Automation automation)
    {
      lock (lockObject)
      {
        // Duplicates are found with Automation.Equals; a match throws and leaves the list
        // unchanged.
        if (automations.Any(a => a.Equals(automation)))
          throw new ArgumentException("Automation with name " + automation.Name + " already exists.");
        automations.Add(automation);
      }
    }

    public void RemoveAutomation(Automation automation)
    {
      lock (lockObject)
        automations.Remove(automations.FirstOrDefault(a => a.Equals(automation)));
    }

    public Automation[] GetAutomations(string url)
    {
      // A relative or unparsable URL, such as "page.html", returns an empty array without taking
      // the lock.
      if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        return Array.Empty<Automation>();
      lock (lockObject)
        return automations.Where(a => a.IsMatching(uri)).ToArray();
    }
  }
}

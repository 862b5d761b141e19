/*
 * Keeps a lock-guarded list of Automation entries without duplicates and finds the first entry
 * whose IsMatching accepts a URL.
 */
using GarmeVan.Modules.Contracts.BasicAuthenticationAutomations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.BasicAuthenticationAutomations
{
    public class BasicAuthenticationAutomations : IBasicAuthenticationAutomations
    {
        private readonly List<Automation> automations = new();
        private readonly object lck = new();

        public Automation[] All
        {
            get
            {
                lock (lck)
                {
                    // Returns a copy, so callers can enumerate it while other threads change the
                    // list.
                    return automations.ToArray();
                }
            }
        }

        public void AddAutomation(Automation automation)
        {
            lock (lck)
            {
                // Duplicates are detected through Automation.Equals, not by reference.
                if (automations.Any(a => a.Equals(automation)))
                    throw new ArgumentException(StringResolver.GetString(-1889605832));

                automations.Add(automation);
            }
        }

        public void RemoveAutomation(Automation automation)
        {
            lock (lck)
            {
                // Removes only the first equal entry.
                automations.Remove(automations.FirstOrDefault(a => a.Equals(automation)));
            }
        }

        public void Dispose()
        {
        }

        public Automation GetAutomation(string url)
        {
            // Input that is not an absolute URL returns null without looking at the list.
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri))
                return null;

            lock (lck)
            {
                // Entries are tested in the order they were added; the first match wins.
                return automations.FirstOrDefault(a => a.IsMatching(uri));
            }
        }
    }
}

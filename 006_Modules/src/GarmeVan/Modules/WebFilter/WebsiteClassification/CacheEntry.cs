/*
 * Works out a page's effective classification from its own domain and keyword results and from
 * those of the frames embedded in it. Direct matches on the entry win. Otherwise child frames are
 * searched recursively, and the first blocking child match is returned. Failing that, the last
 * non-null child result is used, or an allowing classification with no match. A visited set makes
 * cyclic frame graphs end.
 */
using System.Collections.Generic;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;

namespace GarmeVan.Modules.WebFilter.WebsiteClassification
{
	public class CacheEntry
	{
		public Classification DomainClassification;
		public HashSet<CacheEntry> Frames = new HashSet<CacheEntry>();
		public Classification SiteClassification;

		public Classification GetClassification()
		{
			return GetClassification(new HashSet<CacheEntry>());
		}

		private Classification GetClassification(HashSet<CacheEntry> visited)
		{
			// An entry reached a second time on the current path yields allow-without-match
			// instead of recursing forever.
			if (visited.Contains(this))
			{
				return new Classification(true, null);
			}

			// Direct matches take precedence
			if (DomainClassification?.Match != null)
			{
				return DomainClassification;
			}

			if (SiteClassification?.Match != null)
			{
				return SiteClassification;
			}

			// Marked only after the direct checks, so entries that answer directly are never
			// added.
			visited.Add(this);

			// Ends as the last non-null child result; for example, children giving allow-match
			// then null leave allow-match.
			Classification result = null;
			foreach (var childFrame in Frames)
			{
				var classification = childFrame.GetClassification(visited);
				if (classification == null)
				{
					continue;
				}

				result = classification;
				if (result.Match != null && !result.IsAccessAllowed)
				{
					// Found a negative match, stop looking further and return directly.
					return result;
				}
			}

			// Child frame matches or no matches at all
			return result ?? new Classification(true, null);
		}

		public void AddChildFrame(CacheEntry frame)
		{
			Frames.Add(frame);
		}
	}
}

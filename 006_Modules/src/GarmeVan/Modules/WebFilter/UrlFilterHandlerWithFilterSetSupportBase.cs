/*
 * Adds filter sets to the handler and tracks them in a list guarded by the same syncRoot as the
 * filters. CreateFilterSet builds a set through OnCreateFilterSet, records it and then calls
 * OnFilterSetAdded.
 */
using System.Collections.Generic;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.WebFilter
{
	public abstract class UrlFilterHandlerWithFilterSetSupportBase<TUrlFilter, TUrlFilterSet> : UrlFilterHandlerBase<TUrlFilter>, IUrlFilterHandlerWithFilterSetSupport<TUrlFilter, TUrlFilterSet> where TUrlFilter : IUrlFilter where TUrlFilterSet : IUrlFilterSet<TUrlFilter>
	{
		readonly List<TUrlFilterSet> filterSets = new List<TUrlFilterSet>();

		
		public TUrlFilterSet[] FilterSets
		{
			get
			{
				lock (syncRoot)
				{
					return filterSets.ToArray();
				}
			}
		}

		
		public TUrlFilterSet CreateFilterSet()
		{
			lock (syncRoot)
			{
				TUrlFilterSet filterSet = OnCreateFilterSet();
				filterSets.Add(filterSet);
				OnFilterSetAdded(filterSet);
				return filterSet;
			}
		}

		public void RemoveFilterSet(TUrlFilterSet filterSet)
		{
			lock (syncRoot)
			{
				// The destroy and removed hooks run only for a set that was in the list, so
				// removing an unknown set, or the same set twice, does nothing.
				if (filterSets.Remove(filterSet))
				{
					OnDestroyFilterSet(filterSet);
					OnFilterSetRemoved(filterSet);
				}
			}
		}

		
		protected abstract TUrlFilterSet OnCreateFilterSet();

		protected abstract void OnDestroyFilterSet(TUrlFilterSet filterSet);

		protected virtual void OnFilterSetAdded(TUrlFilterSet filterSet)
		{
		}

		protected virtual void OnFilterSetRemoved(TUrlFilterSet filterSet)
		{
		}
	}
	
}

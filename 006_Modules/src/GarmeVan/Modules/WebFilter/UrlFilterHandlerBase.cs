/*
 * Holds a lock-protected list of filters kept sorted by OnSortFilters; on lookup the first match
 * wins. Adding validates first, then OnFiltersAdded lets each new filter prepare itself through
 * ExpandValue and resorts the whole list. Removals report the removed filters to OnFiltersRemoved.
 * The string lookup parses the URL and consults CanFilter before it takes the lock for the Uri
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.WebFilter
{
	
	public abstract class UrlFilterHandlerBase<TUrlFilter> : IUrlFilterHandler<TUrlFilter> where TUrlFilter : IUrlFilter
	{
		readonly List<TUrlFilter> filters = new List<TUrlFilter>();

		protected readonly object syncRoot = new object();

		
		public TUrlFilter[] Filters
		{
			get
			{
				lock (syncRoot)
				{
					return filters.ToArray();
				}
			}
		}

		public void AddFilter(TUrlFilter filter)
		{
			lock (syncRoot)
			{
				if (!filter.IsValid)
				{
					throw new ArgumentException("Invalid filter can not be added");
				}
				filters.Add(filter);
				OnFiltersAdded(new TUrlFilter[1]
				{
					filter
				});
			}
		}

		public void AddFilters(TUrlFilter[] filtersToAdd)
		{
			lock (syncRoot)
			{
				// The whole array is validated before anything is added, so one invalid filter
				// rejects them all.
				if (filtersToAdd.Any((TUrlFilter f) => !f.IsValid))
				{
					throw new ArgumentException("A filter in the given array is not valid. Use the IsValid property to check them before!");
				}
				filters.AddRange(filtersToAdd);
				OnFiltersAdded(filtersToAdd);
			}
		}

		public void RemoveFilter(TUrlFilter filter)
		{
			lock (syncRoot)
			{
				// Replaces the argument with the stored instance equal to it; if none is found,
				// nothing happens.
				filter = filters.FirstOrDefault((TUrlFilter f) => f.Equals(filter));
				if (filter == null)
				{
					return;
				}
				filters.Remove(filter);
				OnFiltersRemoved(new TUrlFilter[1]
				{
					filter
				});
			}
		}

		public void ClearFilters()
		{
			lock (syncRoot)
			{
				// The snapshot is taken before clearing so the hook receives the filters that were
				// removed.
				TUrlFilter[] array = filters.ToArray();
				filters.Clear();
				OnFiltersRemoved(array);
			}
		}

		
		public TUrlFilter GetFilterForUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return default(TUrlFilter);
			}
			Uri result;
			try
			{
				// Relative or malformed strings make the constructor throw and return the default,
				// just as an empty string does.
				result = new Uri(url);
			}
			catch
			{
				return default(TUrlFilter);
			}
			if (!CanFilter(result))
			{
				return GenerateWillNotFilterResult(result);
			}
			lock (syncRoot)
			{
				return GetFilterForUrl(result);
			}
		}

		protected virtual TUrlFilter GenerateWillNotFilterResult(Uri uri)
		{
			return default(TUrlFilter);
		}

		public virtual TUrlFilter GetFilterForUrl(Uri uri)
		{
			// Takes no lock itself; the string overload holds syncRoot around this call.
			return filters.FirstOrDefault((TUrlFilter f) => f.IsMatching(uri));
		}

		protected virtual bool CanFilter(Uri uri)
		{
			return true;
		}

		protected virtual void OnFiltersAdded(TUrlFilter[] filters)
		{
			foreach (TUrlFilter val in filters)
			{
				val.EnsureState(ExpandValue);
			}
			OnSortFilters(this.filters);
		}

		protected virtual void OnSortFilters(List<TUrlFilter> filters)
		{
			filters.Sort((TUrlFilter a, TUrlFilter b) => b.Priority.CompareTo(a.Priority));
		}

		protected virtual void OnFiltersRemoved(TUrlFilter[] filters)
		{
		}

		
		protected abstract string ExpandValue(string value);
	}
}

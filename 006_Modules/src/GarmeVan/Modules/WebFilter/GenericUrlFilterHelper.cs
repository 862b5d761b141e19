/*
 * Answers which URL filter, if any, matches a URL. Every query builds a fresh UrlFilterLookup,
 * loads the given filters into it and asks the base handler for the match, so no state survives
 * between calls. The Configuration.UrlFilter overloads cast their arguments and forward to the
 * IUrlFilter ones.
 */
using System;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.WebFilter
{
    public class GenericUrlFilterHelper : IGenericUrlFilterHelper, IDisposable
	{
		private readonly IEnvironment environment;

		public GenericUrlFilterHelper(IEnvironment environment)
		{
			this.environment = environment;
		}

        public void Dispose()
        {
			// only exists because of the iurlfilterhelper interface
		}

		public bool IsUrlFiltered(string url, GarmeVan.Configuration.UrlFilter filter)
		{
			return IsUrlFiltered(url, filter as IUrlFilter);
		}

		public int GetUrlFilterIndex(string url, GarmeVan.Configuration.UrlFilter[] filters)
		{
			return GetUrlFilterIndex(url, filters as IUrlFilter[]);
		}

		public IUrlFilter GetUrlFilter(string url, GarmeVan.Configuration.UrlFilter[] filters)
		{
			return GetUrlFilter(url, filters as IUrlFilter[]);
		}

        public bool IsUrlFiltered(string url, IUrlFilter filter)
        {
			// A URL counts as filtered when the lookup returns any filter for it.
			var handler = new UrlFilterLookup(environment);
			handler.AddFilter(filter);
			return handler.GetFilterForUrl(url) != null;
        }

        public int GetUrlFilterIndex(string url, IUrlFilter[] filters)
        {
			var handler = new UrlFilterLookup(environment);
			handler.AddFilters(filters);
			var filter = handler.GetFilterForUrl(url);

			// The result is the position Array.IndexOf finds for the matched filter in the
			// caller's array, or -1 when it is not found.
			return Array.IndexOf(filters, filter);
        }

		public IUrlFilter GetUrlFilter(string url, IUrlFilter[] filters)
        {
			var handler = new UrlFilterLookup(environment);
			handler.AddFilters(filters);
			return handler.GetFilterForUrl(url);
		}

        private sealed class UrlFilterLookup : UrlFilterHandlerBase<IUrlFilter>
        {
			private readonly IEnvironment environment;

			public UrlFilterLookup(IEnvironment environment)
            {
				this.environment = environment;
            }

            protected override string ExpandValue(string toExpand)
            {
				// This falls back to the raw text when there is no environment or Expand returns
				// null.
				return environment?.Expand(toExpand) ?? toExpand;
			}

			protected override bool CanFilter(Uri uri)
            {
				// URIs with the about scheme are reported to the base handler as not filterable.
				return uri.Scheme != "about";
            }
        }
    }
}

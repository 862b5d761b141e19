/*
 * Wraps a UrlFilter and adds a block flag and an authorised-user requirement.
 */
using System;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Downloads
{
	public class RestrictedDownloadUrlFilter : IEquatable<RestrictedDownloadUrlFilter>, IUrlFilter, IEquatable<IUrlFilter>
	{
		public bool Block;

		public UrlFilter Filter = new UrlFilter();

		public bool NeedsAuthorizedUser;

		/// <summary>
		/// Returns false when Filter is null instead of throwing.
		/// </summary>
		public bool IsValid => Filter?.IsValid ?? false;

		/// <summary>
		/// Priority, equality, EnsureState and IsMatching all dereference Filter, so it must stay
		/// non-null.
		/// </summary>
		public long Priority => Filter.Priority;

		public bool Equals(IUrlFilter other)
		{
			// Any other IUrlFilter type turns into null in the cast, so the comparison returns
			// false.
			return Equals(other as RestrictedDownloadUrlFilter);
		}

		public bool Equals(RestrictedDownloadUrlFilter other)
		{
			// Compares the two flags first, then the wrapped filters.
			return other != null && Block == other.Block && NeedsAuthorizedUser == other.NeedsAuthorizedUser && Filter.Equals(other.Filter);
		}

		public void EnsureState(Func<string, string> valueExpander)
		{
			Filter.EnsureState(valueExpander);
		}

		public bool IsMatching(Uri uri)
		{
			return Filter.IsMatching(uri);
		}
	}
}

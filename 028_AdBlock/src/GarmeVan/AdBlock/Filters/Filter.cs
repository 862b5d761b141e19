/*
 * Abstract base for filters that decide whether a given URI matches.
 */
using System;

namespace GarmeVan.Adblock.Filters
{
	public abstract class Filter
	{
		public abstract bool IsMatch(Uri uri);
	}
}

using System;
using System.Collections.Generic;

namespace JsonRPC.Reflection
{
	/// <summary>
	/// Provides additional extension methods for IEnumerables
	/// </summary>
	public static class IEnumerableExtensions
	{
		/// <summary>
		/// Returns distinct elements based on the given keys
		/// </summary>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			var seenKeys = new HashSet<TKey>();

			foreach (var element in source)
			{
				if (seenKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}
	}
}

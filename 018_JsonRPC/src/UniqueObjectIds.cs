/*
 * Assigns per-category ids to objects. Each category has its own counter and a weak table keyed by
 * object reference. The same object therefore keeps its id within a category, gets an independent
 * id in every other category, and is not kept alive by the table.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JsonRPC.Reflection;

namespace JsonRPC
{
	/// <summary>
	/// This class offers methods to create unique ids for objects.
	/// </summary>
	public static class UniqueObjectIds
	{
		private class UniqueId
		{
			public readonly long Value;

			public UniqueId(long value)
			{
				Value = value;
			}
		}

		private class CategoryTable
		{
			private readonly IdLongValue idValue = new IdLongValue(0L);
			private readonly ConditionalWeakTable<object, UniqueId> table = new ConditionalWeakTable<object, UniqueId>();

			public long GetId(object obj)
			{
				// GetValue calls the factory only for an object not yet in the table, so later
				// calls return the stored id.
				return table.GetValue(obj, _ => new UniqueId(idValue.Next)).Value;
			}
		}

		private static readonly Dictionary<string, CategoryTable> categories = new Dictionary<string, CategoryTable>();

		public static long GetUniqueId(this object that, string category)
		{
			return GetCategoryTable(category).GetId(that);
		}

		private static CategoryTable GetCategoryTable(string category)
		{
			lock (categories)
			{
				if (categories.TryGetValue(category, out var table))
				{
					return table;
				}

				table = new CategoryTable();
				categories.Add(category, table);
				return table;
			}
		}
	}
}

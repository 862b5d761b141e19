namespace Dralevio.Common
{
	using System.Collections.Generic;

	/// <summary>Comparison of dictionaries by their entries.</summary>
	public static class IDictionaryExt<K, V>
	{
		/// <summary>True where both are null, or both hold the same keys with equal values.</summary>
		public static bool EqualsTo(IDictionary<K, V> ak_First, IDictionary<K, V> ak_Second)
		{
			if (ReferenceEquals(ak_First, ak_Second))
				return true;
			if (ak_First == null || ak_Second == null || ak_First.Count != ak_Second.Count)
				return false;
			foreach (var lk_Pair in ak_First)
			{
				if (!ak_Second.TryGetValue(lk_Pair.Key, out V lk_Value) || !EqualityComparer<V>.Default.Equals(lk_Pair.Value, lk_Value))
					return false;
			}
			return true;
		}
	}
}

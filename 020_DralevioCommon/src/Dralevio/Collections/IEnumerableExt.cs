using System.Collections;

namespace Dralevio.Collections
{
	/// <summary>Element-wise comparison of sequences.</summary>
	public static class IEnumerableExt
	{
		/// <summary>True where both are null, or both give equal elements in the same order.</summary>
		public static bool EqualsTo(this IEnumerable ak_First, IEnumerable ak_Second)
		{
			if (ReferenceEquals(ak_First, ak_Second))
				return true;
			if (ak_First == null || ak_Second == null)
				return false;
			IEnumerator lk_First = ak_First.GetEnumerator();
			IEnumerator lk_Second = ak_Second.GetEnumerator();
			while (true)
			{
				bool lb_First = lk_First.MoveNext();
				if (lb_First != lk_Second.MoveNext())
					return false;
				if (!lb_First)
					return true;
				if (!Equals(lk_First.Current, lk_Second.Current))
					return false;
			}
		}
	}
}

namespace Dralevio.Common.CollectionsAndLinq
{
	/// <summary>Comparison of byte arrays.</summary>
	public static class ByteArrayExt
	{
		/// <summary>True where both are null, or both hold the same bytes.</summary>
		public static bool EqualsTo(this byte[] ak_First, byte[] ak_Second)
		{
			if (ReferenceEquals(ak_First, ak_Second))
				return true;
			if (ak_First == null || ak_Second == null || ak_First.Length != ak_Second.Length)
				return false;
			for (int i = 0; i < ak_First.Length; i++)
				if (ak_First[i] != ak_Second[i])
					return false;
			return true;
		}
	}
}

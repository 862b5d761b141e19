using System;
using System.Linq;

namespace Dralevio.Data
{
	/// <summary>DBNull handling of field values and enum field lists as indexes.</summary>
	public static class k_DataRecordExt
	{
		public static bool IsDbNull(this object ak_Value)
		{
			return ak_Value == DBNull.Value;
		}

		public static bool IsNotDbNull(this object ak_Value)
		{
			return ak_Value != DBNull.Value;
		}

		/// <summary>null becomes DBNull.Value; other values stay.</summary>
		public static object ToDbNull(this object ak_Value)
		{
			return ak_Value ?? DBNull.Value;
		}

		public static int[] ToInt32Array(this Enum[] ak_Values)
		{
			return ak_Values.Select(v => Convert.ToInt32(v)).ToArray();
		}
	}
}

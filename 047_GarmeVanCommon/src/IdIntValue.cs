/*
 * Hands out increasing int ids; starting at startId minus one makes the first Next return startId,
 * and Interlocked gives concurrent callers distinct values.
 */
using JsonRPC;
#region

using System.Threading;

#endregion

namespace GarmeVan.Common
{
	public class IdIntValue : IIdValue<int>
	{
		private int mId;

		public IdIntValue(int startId = 0) { mId = startId - 1; }

		public int Next => Interlocked.Increment(ref mId);
	}
}

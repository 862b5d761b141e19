/*
 * Hands out increasing long ids; the counter starts one below startId so the first Next returns
 * startId, and Interlocked keeps concurrent calls distinct.
 */
using JsonRPC;
#region

using System.Threading;

#endregion

namespace GarmeVan.Common
{
	public class IdLongValue : IIdValue<long>
	{
		private long mId;

		public IdLongValue(long startId = 0) { mId = startId - 1; }

		public long Next => Interlocked.Increment(ref mId);
	}
}

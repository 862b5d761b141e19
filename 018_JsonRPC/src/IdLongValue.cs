using System.Threading;

namespace JsonRPC
{
    /// <summary>
    /// A thread-safe long ID value provider.
    /// </summary>
    public class IdLongValue : IIdValue<long>
    {
        private long currentId;

        /// <summary>
        /// Accesses the next ID of this counter.
        /// </summary>
        public long Next => Interlocked.Increment(ref currentId);

        /// <summary>
        /// Initializes a new ID counter.
        /// </summary>
        /// <param name="startId">The ID to start from.</param>
        public IdLongValue(long startId = 0)
        {
            currentId = startId - 1;
        }
    }
}

using System.Threading;

namespace JsonRPC
{
    /// <summary>
    /// Provides a thread-safe integer ID counter.
    /// </summary>
    public class IdIntValue : IIdValue<int>
    {
        private int currentId;

        /// <summary>
        /// Accesses the next ID of this counter.
        /// </summary>
        public int Next => Interlocked.Increment(ref currentId);

        /// <summary>
        /// Initializes a new ID counter.
        /// </summary>
        /// <param name="startId">The ID to start from.</param>
        public IdIntValue(int startId = 0)
        {
            currentId = startId - 1;
        }
    }
}

namespace JsonRPC
{
    /// <summary>
    /// Class for handling reporting in finalizers
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal sealed class FinalizerReporter<T>
    {
        /// <summary>
        /// An event for notifying of finalization.
        /// </summary>
        /// <param name="data">The data passed in.</param>
        internal delegate void FinalizedEventHandler(T data);

        /// <summary>
        /// Use this event to listen to when the finalizer has triggered.
        /// </summary>
        public event FinalizedEventHandler Finalized;

        /// <summary>
        /// Gets the data.
        /// </summary>
        public T Data { get; internal set; }

        /// <inheritdoc/>
        public FinalizerReporter()
        {
        }

        /// <inheritdoc/>
        /// <param name="data">The data to pass in to an event handler during finalization.</param>
        public FinalizerReporter(T data)
        {
            this.Data = data;
        }

        /// <inheritdoc/>
        ~FinalizerReporter()
        {
            FinalizedEventHandler toBeInvoked;

            lock(this)
            {
                // Ensures after the lock that we aren't already executing.
                toBeInvoked = Finalized;
                Finalized = null;
            }

            if (toBeInvoked == null)
                return;

            toBeInvoked(Data);
        }
    }
}

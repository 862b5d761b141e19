namespace JsonRPC
{
    /// <summary>
    /// Defines the action to perform for a parameter or return value during serialization/deserialization.
    /// </summary>
    public enum CacheType
    {
        /// <summary>
        /// Caching behavior is not defined. For return values this means the value is always considered cachable.
        /// </summary>
        DontCache = 0,

        /// <summary>
        /// Parameter/return values must not be null. If a parameter/return value is null, this method call
        /// will not serve the current method call from the cache, rather process a call at the server.
        /// </summary>
        NonNull = 1,

        /// <summary>
        /// Parameter/return values must not be null. It they are null, the cache entry will still be considered a full match.
        /// </summary>
        Always = 2
    }
}

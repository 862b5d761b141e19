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
        Always = 2,

        /// <summary>
        /// Not cached; the same value as <seealso cref="DontCache"/>.
        /// </summary>
        None = DontCache,

        // Further cache types named by callers (nothing in JsonRPC reads them).
        Never = 3,
        DefaultAllow = 4,
        Constant = 5,
        Disabled = 6,
        Immutable = 7,
        Fixed = 8,
        KeepForever = 9,
        ONCE_PER_COMMAND = 10,
        IfNotNull = 11,
        Static = 12,
        ONLY_ONCE = 13,
        Proxy = 14,
        Instance = 15,
        NoCache = 16,
        Forever = 17,
        Client = 18,
        NotCacheable = 19,
        Object = 20,
        ImmutableProperty = 21,
        Dynamic = 22,
        CacheForEachClient = 23,
        Stable = 24,
        ShortLifeTime = 25,
        Readonly = 26,
        Property = 27,
        Permanent = 28,
        KeepWhileAlive = 29,
        Instanced = 30,
    }
}

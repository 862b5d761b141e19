namespace JsonRPC
{
    /// <summary>
    /// List of universal constants for the RPC library.
    /// </summary>
    public static class WellKnownConstants
    {
        /// <summary>
        /// The property name for the server-assigned instance identifier.
        /// </summary>
        public const string UniqueIdentifierFieldName = "$uniqueIdentifier";

        /// <summary>
        /// The property name containing the adress of the server of a message.
        /// </summary>
        public const string ServerAddressFieldName = "$serverAddress";

        /// <summary>
        /// The property name containing the instance id of the server.
        /// </summary>
        public const string ServerInstanceIdFieldName = "$serverInstanceId";

        /// <summary>
        /// The property name containing the registered type name for the instance.
        /// </summary>
        public const string RPCTypeFieldName = "$rpcType";

        /// <summary>
        /// The property name containing the raw .NET type for the instance
        /// </summary>
        public const string RawTypeFieldName = "$rawType";

        /// <summary>
        /// Indicates the method call had prefetch data attached to it.
        /// </summary>
        public const string PrefetchedCacheData = "$prefetchedCacheData";
    }
}

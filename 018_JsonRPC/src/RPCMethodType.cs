namespace JsonRPC
{
    /// <summary>
    /// Defines the possible types an RPC interface method can be on the client side.
    /// </summary>
    public enum RPCMethodType
    {
        /// <summary>
        /// Represents a regular method that when called will be sent to server for processing.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Represents a property setter method that when called will be sent to server for processing.
        /// </summary>
        Setter = 1,

        /// <summary>
        /// Represents a property getter method that when called will be sent to server for processing.
        /// </summary>
        Getter = 2,

        /// <summary>
        /// Represents a method that when called handles adding a new event handler
        /// on the server.
        /// </summary>
        RegisterEvent = 3,

        /// <summary>
        /// Represents a method that when called handles removing an existinv event handler
        /// from the server.
        /// </summary>
        UnregisterEvent = 4,

        /// <summary>
        /// Represents a method that when called handles removing an existing callback
        /// from the server.
        /// </summary>
        UnregisterCallback = 5,

        /// <summary>
        /// Represents a method that when called handles adding a new callback
        /// on the server.
        /// </summary>
        RegisterCallback = 6,
    }
}

using System;

namespace JsonRPC
{
    /// <summary>Specifies a handler that is registered when a remote client disconnects.</summary>
    /// <param name="connection">The client connection.</param>
    public delegate void ClientConnectionDisconnectedEventHandler(ClientConnection connection);

    /// <summary>Specifies a handler that is registered when a remote client encounters a message.</summary>
    /// <param name="sender">The instance sending the message.</param>
    /// <param name="message">The message.</param>
    public delegate void ClientConnectionMessageReceivedEventHandler(ClientConnection sender, string message);

    /// <summary>
    /// Represents a client connection.
    /// </summary>
    public abstract class ClientConnection
    {
        /// <summary>
        /// Gets or sets the description of any executing action for the client connection.
        /// </summary>
        public string CurrentActionDescription { get; set; }

        /// <summary>
        /// Gets the name of the client connection.
        /// </summary>
        public string Name { get; internal set; } = "<unknown>";

        /// <summary>
        /// Gets the <seealso cref="ClientConnection"/> for the current thread of execution. Only set while executing an RPCMethod.
        /// </summary>
        [field: ThreadStatic]
        public static ClientConnection Current { get; private set; }

        /// <summary>
        /// Gets the <seealso cref="IMessageHandler"/> for the current thread of execution. Only set while executing an RPCMethod.
        /// </summary>
        [field: ThreadStatic]
        public static IMessageHandler CurrentMessageHandler { get; private set; }

        private readonly object syncRoot = new object();
        private int pendingWorkItems;
        private Action pendingOnPong;

        /// <summary>
        /// Gets a value indicating whether the connection has been dropped/disconnected.
        /// </summary>
        public abstract bool IsDisconnected { get; }

        /// <summary>
        /// Gets the connection ID for the <seealso cref="ClientConnection"/> instance.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Triggered if the <seealso cref="ClientConnection"/> instance has been disconnected.
        /// </summary>
        public abstract event ClientConnectionDisconnectedEventHandler Disconnected;

        /// <summary>
        /// Triggered when messages arrive on the <seealso cref="ClientConnection"/> instance.
        /// </summary>
        public abstract event ClientConnectionMessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Initializes a new instance of the <seealso cref="ClientConnection" /> class.
        /// </summary>
        protected ClientConnection()
        {
        }

        /// <summary>
        /// Call this internally in JsonRPC to set the <seealso cref="ClientConnection.Current"/> during invocation of a method.
        /// </summary>
        /// <param name="connection">Must be an instance of <seealso cref="ClientConnection"/>.</param>
        /// <param name="messageHandler">Must be an instance of <seealso cref="IMessageHandler"/>.</param>
        internal static void SetCurrent(ClientConnection connection, IMessageHandler messageHandler)
        {
            ClientConnection.Current = connection;
            CurrentMessageHandler = messageHandler;
        }

        /// <summary>Sends the specified message to the client.</summary>
        /// <param name="message">The message to send.</param>
        public abstract void Send(string message);

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{this.Name} ({this.Id})";
        }

        /// <summary>
        /// Invokes the specified callback once there are no pending work items for the client connection.
        /// </summary>
        /// <param name="onPong">Specifies the callback that is invoked once other pending items have been resolved.</param>
        public void Ping(Action onPong)
        {
            lock (syncRoot)
            {
                if (pendingWorkItems == 0)
                {
                    onPong.Invoke();
                    return;
                }

                this.pendingOnPong += onPong;
            }
        }

        /// <summary>
        /// Adds a reference to a pending work item.
        /// </summary>
        internal void AddWorkItem()
        {
            lock (syncRoot)
                this.pendingWorkItems++;
        }

        /// <summary>
        /// Removes a reference to a pending work item.
        /// </summary>
        internal void RemoveWorkItem()
        {
            lock (syncRoot)
            {
                this.pendingWorkItems--;

                if (this.pendingWorkItems == 0)
                {
                    this.pendingOnPong?.Invoke();
                    this.pendingOnPong = null;
                }
            }
        }
    }
}

namespace Dralevio.Longinus.Client.Net
{
    using System;

    /// <summary>
    /// Command connection to remote message receiver.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IClientConnection : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is open.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        bool IsOpen { get; }

        /// <summary>
        /// Opens the connection for usage.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Closes the connection with timeout.
        /// </summary>
        /// <param name="ar_Timeout">Timeout for closure of connection.</param>
        void Close(TimeSpan ar_Timeout);
    }
}

namespace Dralevio.Longinus.Client.Net
{
    using System;

    /// <summary>
    /// Interface of commands for message delivery.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IClientCommand:
        IDisposable
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        int Version { get; }
    }
}

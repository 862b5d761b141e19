namespace Dralevio.Longinus.Client.Net
{
    using System.Threading.Tasks;

    using Dralevio.Framework;

    /// <summary>
    /// Interface of command sender.
    /// </summary>
    /// <seealso cref="Dralevio.Framework.IDisposableAsync" />
    public interface IClientCommandSender:
        IDisposableAsync
    {
        IClientCommandFactory CommandFactory { get; }

        /// <summary>
        /// Gets the context of the client.
        /// </summary>
        IClientConnectionContext Context { get; }

        /// <summary>
        /// Sends the command asynchronous.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="receiverAddress">Address of the receiver.</param>
        /// <returns>Sending task.</returns>
        Task SendCommandAsync(IClientCommand command, string receiverAddress = null);
    }
}

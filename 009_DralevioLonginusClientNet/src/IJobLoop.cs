namespace Dralevio.Longinus.Client.Net
{
    using System.Threading;
    using System.Threading.Tasks;
    using JetBrains.Annotations;

    public interface IJobLoop
    {
        /// <summary>
        /// Gets messages from server by using the given connection.
        /// </summary>
        /// <param name="connection">Connection to use.</param>
        /// <param name="cancelationToken">Cancelation token.</param>
        /// <returns>Processing task of messages</returns>
        [NotNull]
        Task Loop([NotNull] IClientCommandSender connection, CancellationToken cancelationToken);
    }
}

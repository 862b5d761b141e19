namespace Dralevio.Longinus.Client.Net
{
    using JetBrains.Annotations;

    public interface IServerConnectionData 
    {
        /// <summary>
        /// Gets the host or ip address.
        /// </summary>
        /// <value>
        /// The host or ip address..
        /// </value>
        [NotNull] string HostOrIpAddress { get; }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        int Port { get; }

        /// <summary>
        /// Gets a value indicating whether [validate server certificate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [validate server certificate]; otherwise, <c>false</c>.
        /// </value>
        bool ValidateServerCertificate { get; }
    }
}

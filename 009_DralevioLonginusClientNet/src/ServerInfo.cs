namespace Dralevio.Longinus.Client.Net
{
    using System;

    using JetBrains.Annotations;

    public class ServerInfo
    {
        public ServerInfo(
            [CanBeNull] string serverName,
            int serverPort,
            bool validateServerCertificate,
            int machineId,
            [CanBeNull] string machineName,
            Guid? guid,
            [CanBeNull] byte[] registrationToken,
            [NotNull] string teamName,
            [CanBeNull] string webAppRoot,
            [CanBeNull] string webServicesHostOrIpAddress,
            int webServicesPort)
        {
            this.TeamName = teamName;
            this.TeamAppRoot = webAppRoot;
            this.MachineId = machineId;
            this.MachineName = machineName;
            this.ServerHostOrIpAddress = serverName;
            this.ServerPort = serverPort;
            this.Guid = guid;
            this.RegistrationToken = registrationToken;
            this.WebServicesHostOrIpAddress = webServicesHostOrIpAddress;
            this.WebServicesPort = webServicesPort;
            this.ValidateServerCertificate = validateServerCertificate;
        }

        /// <summary>
        /// Gets the machine's GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public Guid? Guid { get; }

        /// <summary>
        /// Gets the machine identifier.
        /// </summary>
        public int MachineId { get; }

        /// <summary>
        /// Gets the name of the machine.
        /// </summary>
        [CanBeNull]
        public string MachineName { get; }

        /// <summary>
        /// Gets the master password.
        /// </summary>
        [CanBeNull]
        public string MasterPassword { get; set; }

        /// <summary>
        /// Gets the registration token.
        /// </summary>
        [CanBeNull]
        public byte[] RegistrationToken { get; }

        /// <summary>
        /// Gets the name of the SK server.
        /// </summary>
        [CanBeNull]
        public string ServerHostOrIpAddress { get; }

        /// <summary>
        /// Gets the SK server port.
        /// </summary>
        public int ServerPort { get; }

        /// <summary>
        /// Gets the name of the team.
        /// </summary>
        [NotNull]
        public string TeamName { get; }

        /// <summary>
        /// Gets the team app fragment.
        /// </summary>
        public string TeamAppRoot { get; set; }

        public string WebServicesHostOrIpAddress { get; set; }
        public int WebServicesPort { get; set; }
        public bool ValidateServerCertificate { get; set; }

        [NotNull]
        public static ServerInfo CreateUnregistered()
        {
            return new ServerInfo(null, -1, false, 0, null, System.Guid.Empty, null, string.Empty, null, null, -1);
        }
    }
}

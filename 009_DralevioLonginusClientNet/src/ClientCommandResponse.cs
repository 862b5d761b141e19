namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.Collections.Generic;

    using Dralevio.Common;

    public class ClientCommandResponse
    {
        public ClientCommandResponse()
        {
        }
    }

    public class FileDownloadCommandResponse : ClientCommandResponse
    {
        /// <summary>
        /// Gets or sets the file size.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the new data received event.
        /// </summary>
        /// <value>
        /// The new data received event.
        /// </value>
        public EventHandler<EventArgs<FileDownloadCommandResponse>> NewDataReceivedEvent { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public DownloadState State { get; set; }

        /// <summary>
        /// Gets or sets the transfered file bytes.
        /// </summary>
        public long TransferedFileBytes { get; set; }

        [Flags]
        public enum DownloadState
        {
            NotStarted,
            InTransfer,
            ErrorInPreviousFragment,
            Finished,
            Broken
        }
    }

    public class FileDownloadV1CommandResponse : ClientCommandResponse
    {
        /// <summary>
        /// Gets or sets the downloaded file name.
        /// </summary>
        /// <value>
        /// The name of the downloaded file.
        /// </value>
        public string DownloadedFileName { get; set; }
    }

    public class JobResultCommandResponse : ClientCommandResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance has to be removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has to be removed; otherwise, <c>false</c>.
        /// </value>
        public bool HasToBeRemoved { get; set; }
    }

    public class NextJobCommandResponse : ClientCommandResponse
    {
        /// <summary>
        /// Arguments of job passed by the sender.
        /// </summary>
        public IDictionary<string, string> Arguments;

        /// <summary>
        /// Index of job passed by the sender.
        /// </summary>
        public string JobIdx;

        /// <summary>
        /// Name of job passed by the sender.
        /// </summary>
        public string Name;
    }

    public class RegisterClientCommandResponse : ClientCommandResponse
    {
        /// <summary>
        /// Guid of the machine.
        /// </summary>
        /// <value>
        /// The guid.
        /// </value>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the machine identifier.
        /// </summary>
        public int MachineId { get; set; }

        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Token to prove the registration of the client at the server.
        /// </summary>
        public byte[] RegistrationToken { get; set; }

        /// <summary>
        /// Gets or sets the name of the team.
        /// </summary>
        public string TeamName { get; set; }

        /// <summary>
        /// Gets or sets the team web dav application root.
        /// </summary>
        public string TeamWebDavAppRoot { get; set; }

        /// <summary>
        /// Master password to encrypt/decrypt communication blackboards.
        /// </summary>
        public string MasterPassword { get; set; }

        /// <summary>
        /// Port of web services.
        /// </summary>
        public int WebServicesPort { get; set; }

        /// <summary>
        /// Host or IP address of web services.
        /// </summary>
        public string WebServicesHost { get; set; }
    }
}

namespace Dralevio.Longinus.Client.Net
{
    using System;

    using Dralevio.Common;
    using Dralevio.Longinus.Common;
    using Dralevio.Longinus.Common.Net;

    using GarmeVan.Remote.Primitives.AutoRegistration;

    public class RegistrationData :
        IServerConnectionData
    {
        /// <summary>
        /// Gets or sets the addmachine behaviour if an existing machine is found.
        /// </summary>
        /// <value>
        /// The behaviour for an existing machine.
        /// </value>
        public e_AddMachineBehaviour ExistingNameBehaviour { get; set; } = e_AddMachineBehaviour.k_UseExistingMachine;

        /// <summary>
        /// Gets or sets the host or ip address.
        /// </summary>
        /// <value>
        /// The host or ip address.
        /// </value>
        public string HostOrIpAddress { get; set; }

        /// <summary>
        /// Gets or sets the licensed features of the machine.
        /// </summary>
        /// <value>
        /// The licensed features.
        /// </value>
        public ClientProductFeatures LicensedFeatures { get; set; }

        /// <summary>
        /// Gets or sets the mobile information sent as part of the registration.
        /// </summary>
        /// <value>
        /// The mobile.
        /// </value>
        public string Mobile { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [validate server certificate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [validate server certificate]; otherwise, <c>false</c>.
        /// </value>
        public bool ValidateServerCertificate { get; set; }

        public string FolderPath { get; set; }

        public string RegistrationNotes { get; set; }

        public Version ClientVersion { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        public PostalAddress PostalAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [unregistration required].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [unregistration required]; otherwise, <c>false</c>.
        /// </value>
        public bool UnregistrationRequired { get; set; }

        public UserLoginData UserForRegistration;
        public UserLoginData UserForUnregistration;
    }
}

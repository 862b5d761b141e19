/*
 * Registers this client with a server, or removes its registration, while the WsClient is stopped.
 * Register stops the client, optionally opens a sender under the old registration, registers anew,
 * then uses that old sender to destroy the previous registration with its saved machine GUID and
 * token, and restarts the client in a finally block. DoRegisterClient sends a
 * RegisterClientCommand, and from the response it builds the ServerInfo that is written into the
 * shared IClientRegistration. Every sender opened is disposed in a finally block. Credentials come
 * from CreateCredentialsFromUserLoginData in a fixed order of preference.
 */
#region Imports

using System;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Microsoft;
using GarmeVan.Remote.Client;
using GarmeVan.Remote.Primitives.AutoRegistration;
using ICredentials = System.Net.ICredentials;

#endregion

namespace Dralevio.Longinus.Client.Net.WebSockets
{
    public class ClientRegistrator : IClientRegistrator
    {
        #region Public Methods

        public async Task Register(RegistrationData registrationData, bool forceIfRegistered)
        {
            Requires.NotNull(registrationData, nameof(registrationData));
            // Re-registering an already registered client throws unless forceIfRegistered is true.
            Verify.Operation(!clientRegistration.IsRegistered || forceIfRegistered, "Client is already registered.");

            try
            {
                // The client stays stopped for the whole re-registration and is started again in
                // the finally block even if registration throws.
                await client.Stop();

                await DoUnregisterClient(registrationData);
            }
            finally
            {
                await client.Start();
            }
        }

        public async Task Unregister(UserLoginData userLogin)
        {
            Verify.Operation(clientRegistration.IsRegistered, "Client is not registered.");

            // Stop runs outside the try, so the finally block's Start only runs once Stop has
            // completed without throwing.
            await client.Stop();

            try
            {
                var credentials = CreateCredentialsFromUserLoginData(userLogin);

                IClientCommandSender commandSender = null;
                try
                {
                    commandSender = await client.OpenSenderAsync(clientRegistration, credentials);

                    var machineGuid = clientRegistration.MachineGuid;
                    // Value throws if the registration holds no machine GUID.
                    using (var command = new ClientDataCommand(machineGuid.Value, clientRegistration.RegistrationToken))
                    {
                        await commandSender.SendCommandAsync(command);
                    }
                }
                finally
                {
                    if (commandSender != null)
                    {
                        await commandSender.DisposeAsync();
                    }
                }

                // Reached only after the server accepted the command; if sending throws, the local
                // registration data is kept.
                clientRegistration.RemoveRegistrationData();
            }
            finally
            {
                await client.Start();
            }
        }        

        #endregion

        #region Private Methods

        private async Task DoUnregisterClient(RegistrationData registrationData)
        {
            IClientCommandSender commandSender = null;

            try
            {
                var machineGuid = default(Guid?);
                var registrationToken = default(byte[]);

                if (clientRegistration.IsRegistered)
                {
                    // The old GUID and token are saved before DoRegisterClient replaces them
                    // through UpdateRegistrationData, because the destroy request below must name
                    // the previous registration.
                    machineGuid = clientRegistration.MachineGuid;
                    registrationToken = clientRegistration.RegistrationToken;

                    var data = registrationData.UserForUnregistration;
                    if (data != default(UserLoginData))
                    {
                        try
                        {
                            LOGGER.Info("Unregistering client as '{0}'.", data.Name);

                            var credentials = CreateCredentialsFromUserLoginData(data);

                            commandSender = await client.OpenSenderAsync(clientRegistration, credentials);
                        }
                        catch (Exception)
                        {
                            // A failure to open the old sender is swallowed unless unregistration
                            // is required; commandSender then stays null and the old registration
                            // is left on the server.
                            if (registrationData.UnregistrationRequired)
                            {
                                throw;
                            }
                        }
                    }
                }

                // The new registration is made while the old sender is still open, so the destroy
                // step can run afterwards with the old credentials.
                await DoRegisterClient(registrationData);

                if (commandSender != null)
                {
                    try
                    {
                        // machineGuid and registrationToken are set whenever commandSender is
                        // non-null, since both are assigned in the same branch that opens the
                        // sender.
                        using (var request = new ClientDataCommand(machineGuid.Value, registrationToken))
                        {
                            await commandSender.SendCommandAsync(request);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed destroy is only logged, so a successful new registration is
                        // never rolled back.
                        LOGGER.Info(ex, "Failed to destroy registration: '{0}'.", ex.Message);
                    }
                }
            }
            finally
            {
                if (commandSender != null)
                {
                    // The old sender is disposed even when DoRegisterClient throws.
                    await commandSender.DisposeAsync();
                }
            }
        }

        private async Task DoRegisterClient(RegistrationData registrationData)
        {
            var credentials = CreateCredentialsFromUserLoginData(registrationData.UserForRegistration);

            IClientCommandSender commandSender = null;
            // Bound through the RegisterClientCommand constructor's out parameter; its fields are
            // read only after the send has completed and the sender is disposed.
            RegisterClientCommandResponse response;

            try
            {
                // The sender targets the connection described by registrationData, not by the
                // stored registration, because the client may not be registered yet.
                commandSender = await client.OpenSenderAsync(registrationData, credentials);

                using (var command = new RegisterClientCommand(
                                                               blackboardManager,
                                                               localSettings,
                                                               licenseFileFullPath,
                                                               this.clientRegistration,
                                                               registrationData.DisplayName,
                                                               registrationData.FolderPath,
                                                               registrationData.ClientVersion,
                                                               registrationData.TimeZone,
                                                               registrationData.PostalAddress,
                                                               registrationData.Mobile,
                                                               registrationData.LicensedFeatures,
                                                               registrationData.RegistrationNotes,
                                                               registrationData.ExistingNameBehaviour, out response))
                {
                    await commandSender.SendCommandAsync(command);
                }
            }
            finally
            {
                if (commandSender != null)
                {
                    await commandSender.DisposeAsync();
                }
            }

            // Server address, port and certificate validation come from the request, while the
            // machine identity, token, team and web-service endpoint come from the server's
            // response.
            var serverInfo = new ServerInfo(
                                            serverName: registrationData.HostOrIpAddress,
                                            serverPort: registrationData.Port,
                                            validateServerCertificate: registrationData.ValidateServerCertificate,
                                            machineId: response.MachineId,
                                            machineName: response.MachineName,
                                            guid: response.Guid,
                                            registrationToken: response.RegistrationToken,
                                            teamName: response.TeamName,
                                            webAppRoot: response.TeamWebDavAppRoot,
                                            webServicesHostOrIpAddress: response.WebServicesHost,
                                            webServicesPort: response.WebServicesPort);

            // The master password is set before the registration data is updated with
            // justRegistered true.
            clientRegistration.SetMasterPassword(response.MasterPassword);

            clientRegistration.UpdateRegistrationData(serverInfo, justRegistered: true);

            // Host and port are read back from the registration after it has been updated.
            LOGGER.Info("Registration completed for '{0}:{1}'.", clientRegistration.HostOrIpAddress, clientRegistration.Port);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks one credential form in a fixed order: a non-blank token first, then name with a
        /// non-empty JWT, then name with a password that is not default, and otherwise name with
        /// the password hash. For example, a token of "abc" yields token credentials even when name
        /// is empty.
        /// </summary>
        private static ICredentials CreateCredentialsFromUserLoginData(UserLoginData userLoginData)
        {
            var name         = userLoginData.Name;
            var password     = userLoginData.Password;
            var passwordHash = userLoginData.PasswordHash;
            var token        = userLoginData.Token;

            // A token made only of whitespace is ignored, and the next form is tried.
            if (!string.IsNullOrWhiteSpace(token))
            {
                return CredentialsHelper.CreateNetworkCredentials(token);
            }

            // A name is required only when no usable token is given; null or empty throws.
            Requires.NotNullOrEmpty(name, nameof(name));

            if (!string.IsNullOrEmpty(userLoginData.JwtToken))
            {
                return CredentialsHelper.CreateNetworkCredentials(name, new JwtToken(userLoginData.JwtToken));
            }

            if (password != default)
            {
                return CredentialsHelper.CreateNetworkCredentials(name, password);
            }

            return CredentialsHelper.CreateNetworkCredentials(name, passwordHash);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// One logger is shared by all instances.
        /// </summary>
        static readonly ILogger LOGGER = LoggerFactory.Default.Create<ClientRegistrator>();

        private readonly IBlackboardManager     blackboardManager;
        private readonly ILocalSettings         localSettings;
        /// <summary>
        /// Non-empty by constructor rule; passed to every RegisterClientCommand.
        /// </summary>
        private readonly string                 licenseFileFullPath;
        /// <summary>
        /// Stopped and restarted around each registration change, so these operations must not
        /// overlap with its normal running.
        /// </summary>
        private readonly WsClient               client;
        private readonly IClientRegistration    clientRegistration;

        #endregion Private Members

        #region Constructor&Destructor

        public ClientRegistrator(IBlackboardManager blackboardManager, ILocalSettings localSettings, IClientRegistration registration, WsClient client, string licenseFileFullPath)
        {
            Requires.NotNull(registration, nameof(registration));
            Requires.NotNull(blackboardManager, nameof(blackboardManager));
            Requires.NotNull(client, nameof(client));
            Requires.NotNullOrEmpty(licenseFileFullPath, nameof(licenseFileFullPath));

            this.client              = client;
            this.clientRegistration  = registration;
            this.licenseFileFullPath = licenseFileFullPath;
            this.blackboardManager   = blackboardManager;
            this.localSettings       = localSettings;
        }

        #endregion Constructor&Destructor

    }
}

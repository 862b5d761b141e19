/*
 * Exposes client registration over gRPC: callers can read auto-registration status and stored
 * registration data, register or unregister the machine, delete the stored data, and toggle server
 * certificate validation. Read-only calls map values from the registration store into response
 * messages. Register and Unregister build login and registration data from the request, delegate
 * to the registrator, and turn any exception into a failed response carrying a numeric code. Calls
 * that change stored connection data stop the default connection manager and start it again
 * afterwards, with the restart placed in a finally block.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;
using GarmeVan.Remote.Client.Grpc.Registration;
using GarmeVan.Remote.Primitives.AutoRegistration;

namespace GarmeVan.Remote.Client;

public class ClientRegistrationService : ClientRegistration.ClientRegistrationBase
{
    public static readonly ILogger Log = LoggerFactory.Default.Create("Monitoring.ClientRegistrationService");

    /// <summary>
    /// Read once, when the type is initialised. If the executing assembly has no version, the throw
    /// surfaces as a TypeInitializationException on first use of this class.
    /// </summary>
    private static readonly Version ClientVersion = Assembly.GetExecutingAssembly().GetName().Version ?? throw new InvalidOperationException("Assembly version not defined");

    private readonly IClientRegistration clientRegistration;

    private readonly IClientRegistrator clientRegistrator;

    private readonly IClientDefaultConnectionManager client;

    private readonly IClientAutoRegistrationStatus autoRegistrationStatus;

    public ClientRegistrationService(IClientRegistration clientRegistration,IClientRegistrator clientRegistrator, IClientAutoRegistrationStatus autoRegistrationStatus,IClientDefaultConnectionManager client)
    {
        Requires.NotNull(client);
        Requires.NotNull(clientRegistration);
        Requires.NotNull(clientRegistrator);
        Requires.NotNull(autoRegistrationStatus);
        this.client = client;
        this.clientRegistration = clientRegistration;
        this.clientRegistrator = clientRegistrator;
        this.autoRegistrationStatus = autoRegistrationStatus;
    }

    /// <summary>
    /// Returns a snapshot of the three status values, read one after another with no lock, so they
    /// are not guaranteed to be consistent with each other.
    /// </summary>
    public override Task<GetAutoregistrationStatusResponse> GetAutoregistrationStatus(GetAutoregistrationStatusRequest request, global::Grpc.Core.ServerCallContext context)
        => Task.FromResult(new GetAutoregistrationStatusResponse
                           {
                               LoginDataAvailable = autoRegistrationStatus.IsLoginDataAvailable,
                               FailedCount = autoRegistrationStatus.FailCount,
                               RegistrationRunning = autoRegistrationStatus.IsRegistrationRunning,
                           });

    public override Task<GetRegistrationDataResponse> GetRegistrationData(GetRegistrationDataRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // The registration data is read even for an unregistered client, so the server address,
        // ports and names are returned in either state.
        var reginfo = clientRegistration.GetRegistrationData();
        return Task.FromResult(new GetRegistrationDataResponse
                               {
                                   IsRegistered = clientRegistration.IsRegistered,
                                   Server = new ServerConnectionData
                                            {
                                                HostOrIpAddress = reginfo.ServerHostOrIpAddress,
                                                Port = reginfo.ServerPort,
                                                ValidateServerCertificate = reginfo.ValidateServerCertificate,
                                            },
                                   WebServicesPort = reginfo.WebServicesPort,
                                   MachineGuid = clientRegistration.IsRegistered ? reginfo.Guid.ToString() : null,
                                   RegistrationTokenBase64 = clientRegistration.IsRegistered ? Convert.ToBase64String(reginfo.RegistrationToken) : null,
                                   MachineName = reginfo.MachineName,
                                   TeamName = reginfo.TeamName,
                                   TeamApplicationRoot = reginfo.TeamAppRoot,
                               });
    }

    public override async Task<RegisterResponse> Register(RegisterRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // A missing postal address in the request becomes null instead of an empty address object.
        PostalAddress? address = request.Address != null ? new PostalAddress
                                                            {
                                                                Country = request.Address.Country,
                                                                State = request.Address.State,
                                                                PostalCode = request.Address.PostalCode,
                                                                City = request.Address.City,
                                                                Street = request.Address.Street,
                                                                HouseNumber = request.Address.HouseNumber,
                                                            } : null;
        // ReplaceIfNameExists true gives ReplaceMachine. When it is false, a name clash makes the
        // registrator report an error.
        e_AddMachineBehaviour existingNameBehaviour = request.ReplaceIfNameExists ? e_AddMachineBehaviour.ReplaceMachine : e_AddMachineBehaviour.ReturnError;
        RegistrationData registrationData = new RegistrationData
                               {
                                   UserForRegistration = new UserLoginData
                                                         {
                                                             Name = request.UserCredentials.UserName,
                                                             Password = request.UserCredentials.Password,
                                                             JwtToken = request.UserCredentials.JwtToken,
                                                         },
                                   HostOrIpAddress = request.Server.HostOrIpAddress,
                                   ValidateServerCertificate = request.Server.ValidateServerCertificate,
                                   Mobile = request.Phone,
                                   Port = request.Server.Port,
                                   DisplayName = request.DisplayName,
                                   RegistrationNotes = request.RegistrationNotes,
                                   ClientVersion = ClientVersion,
                                   TimeZone = TimeZoneInfo.Local,
                                   PostalAddress = address,
                                   LicensedFeatures = ClientProductFeatures.Kiosk_Module_1 | ClientProductFeatures.GalleryApp | ClientProductFeatures.Kiosk_Module_2 | ClientProductFeatures.AllowRemoteCallsByAdministrator | (ClientProductFeatures)request.LicensedFeatures,
                                   ExistingNameBehaviour = existingNameBehaviour,
                               };
        // Every exception from registration is caught and returned as Success=false with a code
        // and message, so a failure never reaches the gRPC caller as an RPC error.
        try
        {
            await clientRegistrator.Register(registrationData, false);
            return new RegisterResponse
                   {
                       Success = true,
                   };
        }
        catch (Exception ex)
        {
            // The code is logged at Info level and also returned to the caller together with the
            // exception message.
            int errorCode = ProblemCodeFromException(ex);
            Log.Info(ex, "Machine registration failed. Code: {0}. Exception: {1}",
                     errorCode,
                     ex.Message);
            return new RegisterResponse
                   {
                       Success = false,
                       ErrorCode = errorCode,
                       ErrorMessage = ex.Message,
                   };
        }
    }

    public override Task<RemoveRegistrationDataResponse> RemoveRegistrationData(RemoveRegistrationDataRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // The connection manager is stopped before the stored data is removed. Start runs in
        // finally, so it restarts even when RemoveRegistrationData throws.
        client.Stop();
        try
        {
            return Task.FromResult(new RemoveRegistrationDataResponse
                                   {
                                       Removed = clientRegistration.RemoveRegistrationData(),
                                   });
        }
        finally
        {
            client.Start();
        }
    }

    public override Task<SetValidateServerCertificateResponse> SetValidateServerCertificate(SetValidateServerCertificateRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var reginfo = clientRegistration.GetRegistrationData();
        // Nothing is written and the connection is not restarted when the requested value matches
        // the stored one.
        if (reginfo.ValidateServerCertificate != request.NewValue)
        {
            reginfo.ValidateServerCertificate = request.NewValue;
            // The changed value is persisted first. The stop/start cycle after it then runs with
            // the updated setting.
            clientRegistration.UpdateRegistrationData(reginfo, false);
            try
            {
                // If Stop throws, the finally block still calls Start, and the exception then
                // propagates to the caller.
                client.Stop();
            }
            finally
            {
                client.Start();
            }
        }

        return Task.FromResult(new SetValidateServerCertificateResponse());
    }

    public override async Task<UnregisterResponse> Unregister(UnregisterRequest request, global::Grpc.Core.ServerCallContext context)
    {
        try
        {
            var loginData = new UserLoginData
                            {
                                Name = request.UserCredentials.UserName,
                                Password = request.UserCredentials.Password,
                                JwtToken = request.UserCredentials.JwtToken,
                            };
            // Failures follow the same path as Register: they are caught and mapped to a coded
            // response.
            await clientRegistrator.Unregister(loginData).ConfigureAwait(false);
            return new UnregisterResponse
                   {
                       Success = true,
                   };
        }
        catch (Exception ex)
        {
            int errorCode = ProblemCodeFromException(ex);
            Log.Info(ex, "Machine unregistration failed. Code: {0}. Exception: {1}",
                     errorCode,
                     ex.Message);
            // This is the only error code that triggers a local side effect. All other codes leave
            // the stored data untouched.
            if (errorCode == 115) // remove online registration data, if the machine is unknown
            {
                clientRegistration.RemoveRegistrationData();
            }

            return new UnregisterResponse
                   {
                       Success = false,
                       ErrorCode = errorCode,
                       ErrorMessage = ex.Message,
                   };
        }
    }

    /// <summary>
    /// The first matching arm wins. An ExternalException passes its own ErrorCode through
    /// unchanged, a NotConnectedException is mapped by its Reason, and any other exception type
    /// yields 20000.
    /// </summary>
    private static int ProblemCodeFromException(Exception ex)
        => ex switch
           {
               ExternalException exException => exException.ErrorCode, // GarmeVan Error Numbers
               NotConnectedException notConnectedException => ProblemCodeFromNotConnectedException(notConnectedException),
               UriFormatException => 11003, // ERR_URI_INVALID
               _ => 20000,
           };

    /// <summary>
    /// The network and timeout reasons share one code. Any reason not listed falls through to
    /// 11002.
    /// </summary>
    private static int ProblemCodeFromNotConnectedException(NotConnectedException notConnectedEx)
        => notConnectedEx.Reason switch
           {
               ConnectingFailedReason.ConnectionFailedServerNotFound => 11001,
               ConnectingFailedReason.ConnectionFailedNetwork or ConnectingFailedReason.ConnectionFailedTimeout => 104,
               ConnectingFailedReason.ConnectionFailedAuthentication => 11003,
               ConnectingFailedReason.ConnectionFailedSecuredServer => 11004,
               ConnectingFailedReason.ConnectionFailedNotSecuredServer => 11005,
               ConnectingFailedReason.ConnectionFailedServer => 11006,
               _ => 11002, // just 'ConnectionFailed'
           };
}

/*
 * Wraps a local HTTP JSON API for a client's registration with a server, mapping between the app's
 * own types and the request and response contracts. Each call builds its URL from the inherited
 * BaseHostUrl plus a route from ApiRoutes, then hands the HTTP work to the inherited
 * ExecuteFunctionAsync as a delegate. Reading registration data, registering and unregistering
 * share one route and differ only by verb: GET, POST and PUT. Auto-registration status and the
 * certificate-validation setting each use a route of their own.
 */
using GarmeVan.Remote.Client.Grpc.Registration;
using System;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

public sealed class ClientRegistrationService : HttpServiceClientBase, IClientRegistrationService
{
    public ClientRegistrationService(IRemoteClientPortResolver resolver) : base(resolver)
    {
    }

    public async Task<AutoRegistrationStatus> GetAutoRegistrationStatusAsync()
    {
        var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368019));
        // GetFromJsonAsync throws on a non-success status, so no separate status check is needed,
        // and this read always runs without cancellation.
        var respMessage = await ExecuteFunctionAsync<GetAutoregistrationStatusResponse>(() =>
            HttpClient.GetFromJsonAsync<GetAutoregistrationStatusResponse>(methodUrl, CancellationToken.None));

        // The response fields are passed in order: whether login data is available, the failure
        // count, and whether registration is running.
        return new AutoRegistrationStatus(respMessage.LoginDataAvailable, respMessage.FailedCount, respMessage.RegistrationRunning);
    }

    public Task<RegistrationData> GetRegistrationDataAsync()
    {
        // Convenience overload that passes CancellationToken.None, so this request cannot be
        // cancelled.
        return GetRegistrationDataAsync(CancellationToken.None);
    }

    public async Task<RegistrationData> GetRegistrationDataAsync(CancellationToken cancellationToken)
    {
        var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368037));
        // The caller's token reaches GetFromJsonAsync, so cancelling aborts the request before any
        // RegistrationData is built.
        var respMessage = await ExecuteFunctionAsync<GetRegistrationDataResponse>(() => 
            HttpClient.GetFromJsonAsync<GetRegistrationDataResponse>(methodUrl, cancellationToken)).ConfigureAwait(false);

        return new RegistrationData(respMessage);
    }

    public async Task<RegisterResult> RegisterAsync(RegistrationInput input, bool replaceIfNameExists)
    {
        var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368037));

        // Flattens the input into a nested request of credentials, server endpoint and postal
        // address, sending MachineName as DisplayName, MobileNumber as Phone and StreetAddress as
        // Street.
        var data = new RegisterRequest
        {
            UserCredentials = new UserCredentials
            {
                UserName = input.UserName,
                Password = input.Password,
                JwtToken = input.JwtToken,
            },
            Server = new ServerConnectionData
            {
                HostOrIpAddress = input.HostName,
                Port = input.Port,
                ValidateServerCertificate = input.ValidateServerCertificate
            },
            Address = new Address
            {
                City = input.City,
                Country = input.Country,
                HouseNumber = input.HouseNumber,
                PostalCode = input.PostalCode,
                State = input.State,
                Street = input.StreetAddress
            },
            DisplayName = input.MachineName,
            Phone = input.MobileNumber,
            LicensedFeatures = 2047,
            RegistrationNotes = input.Notes,
            ReplaceIfNameExists = replaceIfNameExists
        };

        return await ExecuteFunctionAsync<RegisterResult>(async () =>
        {
            var response = await HttpClient.PostAsJsonAsync(methodUrl, data).ConfigureAwait(false);

            // A non-2xx status throws HttpRequestException here, so HTTP-level rejections never
            // become a RegisterResult; only a successful response whose body reports Success false
            // yields an Error.
            response.EnsureSuccessStatusCode();

            var jsonResult = (RegisterResponse)await response.Content.ReadFromJsonAsync(typeof(RegisterResponse)).ConfigureAwait(false);
            return new RegisterResult
            {
                Success = jsonResult.Success,
                Error = !jsonResult.Success ? new Error() { Code = jsonResult.ErrorCode, Message = jsonResult.ErrorMessage } : null,
            };
        });
    }

    public async Task<UnregisterResult> UnregisterAsync(UnregistrationInput input)
    {
        var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368037));

        var data = new UnregisterRequest
        {
            UserCredentials = new UserCredentials
            {
                UserName = input.UserName,
                Password = input.Password,
                JwtToken = input.JwtToken,
            }
        };

        return await ExecuteFunctionAsync<UnregisterResult>(async () =>
        {
            // Unregistering is a PUT to the same route that registration POSTs to, and it carries
            // only the credentials.
            var response = await HttpClient.PutAsJsonAsync(methodUrl, data).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            var jsonResult = (UnregisterResponse)await response.Content.ReadFromJsonAsync(typeof(UnregisterResponse)).ConfigureAwait(false);

            // Same mapping as in RegisterAsync: Error is null exactly when Success is true.
            return new UnregisterResult { 
                Success = jsonResult.Success,
                Error = !jsonResult.Success ? new Error() { Code = jsonResult.ErrorCode, Message = jsonResult.ErrorMessage } : null
            };
        });
    }

    public async Task SetValidateServerCertificateAsync(bool validateServerCertificate)
    {
        var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368470));

        var data = new SetValidateServerCertificateRequest { NewValue = validateServerCertificate };

        // No response body is read here, and this overload of ExecuteFunctionAsync yields no value
        // to the caller.
        await ExecuteFunctionAsync(() =>
            HttpClient.PutAsJsonAsync(methodUrl, data));
    }
}

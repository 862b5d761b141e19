/*
 * Wraps a client registration service, a shared key-value blackboard, local storage and an HTTPS
 * web API behind one client-side interface. Registration data is fetched synchronously through
 * TryGetResult, which starts the async call on the thread pool and polls it ten times, 300 ms
 * apart. The RegistrationData getter keeps retrying until a result arrives, and most members read
 * it first. The constructor registers the blackboard with the message handler and copies a master
 * password from the blackboard into storage, so later lookups can fall back to storage. User
 * rights come either from password-checked blackboard entries offline or from two authenticated
 * web calls, and Initialize pushes geo-position settings from configuration onto the blackboard.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.Contracts.Storage;
using GarmeVan.SiteRemote;

// ReSharper disable InconsistentlySynchronizedField

namespace GarmeVan.Modules.SiteRemote
{
    public class SiteRemote : ISiteRemote
    {
        #region Constructor

        /// <summary>
        /// A null messageHandler is allowed and only skips registering the blackboard.
        /// InitializeMasterPassword runs last because it needs _storage and _blackboardService to
        /// be assigned already.
        /// </summary>
        public SiteRemote(
            IMessageHandler messageHandler,
            ICryptography cryptography,
            IBlackboardService blackboardService,
            IClientRegistrationService clientRegistrationService,
            ILogger logger,
            IStorage storage,
            IContainer container
        )
        {
            _container = container;
            _storage = storage;
            _cryptography = cryptography;
            _logger = logger;
            _blackboardService = blackboardService;
            _clientRegistrationService = clientRegistrationService;
            // This single Blackboard instance is both registered with the message handler and
            // returned by the Blackboard property, so both paths see the same object.
            _blackboard = new Blackboard(blackboardService);

            messageHandler?.RegisterInstance(_blackboard);

            InitializeMasterPassword();
        }

        #endregion

        private readonly Blackboard _blackboard;
        private readonly IBlackboardService _blackboardService;
        private readonly IClientRegistrationService _clientRegistrationService;
        private readonly ICryptography _cryptography;
        private readonly ILogger _logger;
        private readonly IStorage _storage;
        private readonly IContainer _container;
        /// <summary>
        /// Set only by Initialize after all of its blackboard writes succeed, and never reset.
        /// </summary>
        private bool _isInitialized;

        #region Disposing logic

        public void Dispose() { }

        #endregion

        #region ISiteRemote

        /// <summary>
        /// Blocks the calling thread until the service answers. Each attempt polls for about 3 s,
        /// and a timeout or EndpointNotFoundException leads to a 0.5 s pause and another attempt
        /// with no upper limit. Any other exception escapes to the caller. A completed call may
        /// still yield null if the service returns null.
        /// </summary>
        public RegistrationData RegistrationData
        {
            get
            {
                RegistrationData registrationData;
                while (true)
                {
                    try
                    {
                        bool completed = TryGetResult(() =>
                            _clientRegistrationService.GetRegistrationDataAsync(), out registrationData);

                        if (!completed)
                            throw new TimeoutException();

                        break;
                    }
                    catch (EndpointNotFoundException)
                    {
                        // The inner loop breaks after its first pass, so this is a single 0.5 s
                        // pause before the outer loop retries.
                        TimeSpan duration = TimeSpan.FromSeconds(0.5);
                        while (true)
                        {
                            Thread.Sleep(duration);
                            break;
                        }
                    }

                    catch (TimeoutException)
                    {
                        // Same single 0.5 s pause as above, applied when one polling window of
                        // about 3 s passes without a result.
                        TimeSpan duration = TimeSpan.FromSeconds(0.5);
                        while (true)
                        {
                            Thread.Sleep(duration);
                            break;
                        }
                    }
                }
                
                return registrationData;
            }
        }

        public Task<RegistrationData> GetRegistrationDataAsync() => _clientRegistrationService.GetRegistrationDataAsync();

        /// <summary>
        /// Makes one polling attempt of about 3 s. It returns null on timeout and also on any
        /// exception, including one rethrown from a faulted service call.
        /// </summary>
        public AutoRegistrationStatus AutoRegistrationStatus
        {
            get
            {
                try
                {
                    if (TryGetResult(() => _clientRegistrationService.GetAutoRegistrationStatusAsync(),
                            out AutoRegistrationStatus status))
                        return status;

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public IBlackboard Blackboard => _blackboard;

        /// <summary>
        /// Reading RegistrationData after unregistering blocks until the service answers again, and
        /// its value is discarded.
        /// </summary>
        public async Task<UnregisterResult> UnregisterAsync(UnregistrationInput input)
        {
            UnregisterResult result = await _clientRegistrationService.UnregisterAsync(input).ConfigureAwait(false);
            // ReSharper disable once UnusedVariable
            RegistrationData registrationData = RegistrationData;
            return result;
        }

        /// <summary>
        /// The bool from TryGetResult is ignored, so a call that does not finish within about 3 s
        /// returns silently while the task keeps running. An exception from a task that did finish
        /// still propagates.
        /// </summary>
        public void SetValidateServerCertificate(bool validateServerCertificate)
        {
            TryGetResult(() => _clientRegistrationService.SetValidateServerCertificateAsync(validateServerCertificate));
        }

        /// <summary>
        /// Looks on the blackboard first and in storage second, and logs an error and returns null
        /// when neither holds a value.
        /// </summary>
        private string GetMasterPassword()
        {
            string password;

            password = GetMasterPasswordFromBlackBoard();
            if (password != null)
                return password;

            password = GetMasterPasswordFromStorage();
            if (password != null)
                return password;

            _logger.Error("No master password found on blackboard or in storage.");

            return null;
        }

        private string GetMasterPasswordFromBlackBoard()
        {
            // Returns null when the key is absent. An entry whose value is not a string makes the
            // cast throw InvalidCastException.
            if (!_blackboardService.TryGet(Dralevio.Longinus.Common.Blackboard.k_ClassPath<Dralevio.Longinus.Common.Blackboard.CtS.Security.MasterPassword>.FN, out BlackboardEntry entry))
                return null;
            return (string)entry?.Value;
        }

        private string GetMasterPasswordFromStorage()
        {
            if (_storage == null)
                return null;

            // Uses the same storage key that InitializeMasterPassword writes.
            IStorageEntry masterPasswordStorage = _storage.Find("Security.MasterPassword");
            return (string)masterPasswordStorage?.Value;
        }

        /// <summary>
        /// Copies the blackboard's master password into storage. FindOrCreate seeds a new entry
        /// with the password, and the Value assignment overwrites an entry that already existed.
        /// Nothing happens when storage is null or the blackboard holds no string.
        /// </summary>
        private void InitializeMasterPassword()
        {
            if (_storage == null)
                return;

            if (GetMasterPasswordFromBlackBoard() is string masterPassword)
            {
                _storage.FindOrCreate("Security.MasterPassword", masterPassword, true, true).Value =
                    masterPassword;
            }
        }

        /// <summary>
        /// The stored master password may be a serialized DerivedKeyInfo. If it parses, the hash
        /// check decides, and otherwise the plain strings are compared. Any exception yields false.
        /// With no master password at all, the comparison is true only for a null password.
        /// </summary>
        public bool IsMasterPassword(string password)
        {
            try
            {
                string masterPassword = GetMasterPassword();

                if (TryParsing(masterPassword, password, out bool result))
                    return result;

                return masterPassword == password;
            }
            catch
            {
                return false;
            }
        }

        #region Offline methods

        /// <summary>
        /// Only an explicit IsRegistered of false throws, so null registration data passes. Each
        /// "TeamMemberUsers." blackboard entry must hold OfflineUserData JSON. The first entry
        /// whose name matches case-insensitively and whose password hash verifies supplies the
        /// rights. If no entry matches, an exception is thrown.
        /// </summary>
        public async Task<SiteRemoteUserRights[]> GetOfflineUserRightsAsync(string username, string password)
        {
            RegistrationData registrationData = RegistrationData;

            if (registrationData?.IsRegistered == false)
                throw new InvalidOperationException("Not registered");

            return await Task.Run(() =>
            {
                foreach (BlackboardEntry entry in Blackboard.GetEntriesByPrefix("TeamMemberUsers."))
                {
                    string json = (string)entry.Value;
                    var user = JObject.Parse(json).ToObject<OfflineUserData>(JsonSerializerHelper.DefaultSerializer);

                    if (!user.Name.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if (!_cryptography.VerifyPasswordHash(password, user.PasswordInfo))
                        continue;

                    // Expands the Rights flags into the enum members they contain. For example,
                    // with members 1, 2 and 4 and Rights 5, the result holds the 1 and 4 members.
                    // A zero-valued member never appears, because x & 0 is 0.
                    return ((SiteRemoteUserRights[])Enum.GetValues(typeof(SiteRemoteUserRights)))
                        .Where(r => (user.Rights & r) != 0).ToArray();
                }

                throw new Exception("No offline SiteRemote user found.");
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same registration check as the offline path, but rights come from the web API.
        /// </summary>
        public async Task<SiteRemoteUserRights[]> GetUserRights(string username, string password)
        {
            RegistrationData registrationData = RegistrationData;

            if (registrationData?.IsRegistered == false)
                throw new InvalidOperationException("Not registered");

            return await GetUserRightsAsync(username, password, registrationData).ConfigureAwait(false);
        }

        /// <summary>
        /// The machine lookup runs first and gates the user lookup. Both send the same Basic
        /// credentials, and a null result from either gives an empty array.
        /// </summary>
        private async Task<SiteRemoteUserRights[]> GetUserRightsAsync(string username, string password, RegistrationData registrationData)
        {
            SiteRemoteMachine machine = await GetMachine(username, password, registrationData).ConfigureAwait(false);
            if (machine == null) return Array.Empty<SiteRemoteUserRights>();
            SiteRemoteUser user = await GetUser(username, password, registrationData).ConfigureAwait(false);
            if (user == null) return Array.Empty<SiteRemoteUserRights>();
            return ((SiteRemoteUserRights[])Enum.GetValues(typeof(SiteRemoteUserRights))).Where(r => (user.Rights & r) != 0).ToArray();
        }

        /// <summary>
        /// Returns true only when a plain GET to the API version endpoint answers 200. No
        /// certificate callback is set here, so default TLS validation applies. A certificate
        /// failure, an error status or any other exception ends in false.
        /// </summary>
        public async Task<bool> IsServerCertificateValid()
        {
            try
            {
                RegistrationData registrationData = RegistrationData;

                if (registrationData == null || !registrationData.IsRegistered)
                    return false;

                // Port 0 or 443 is left out of the URL, while any other port is appended. For
                // example, 8443 gives "host:8443".
                string port = registrationData.WebServicePort == 0 || registrationData.WebServicePort == 443
                    ? string.Empty
                    : $":{registrationData.WebServicePort}";

                string url = $"https://{registrationData.ServerName}{port}/SiteRemote/Api/GarmeVan/GetApiVersion";
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;

                using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                        return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// File.Delete raises no error when the file is absent, but it does throw when the GarmeVan
        /// folder itself is missing.
        /// </summary>
        public void DeleteAutoregistration()
        {
            File.Delete(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "GarmeVan", "SiteRemoteAutoregistration.json"));
        }

        /// <summary>
        /// As with unregistering, the blocking RegistrationData read afterwards waits for the
        /// service, and its value is discarded.
        /// </summary>
        public async Task<RegisterResult> RegisterAsync(RegistrationInput input, bool replaceIfNameExists)
        {
            RegisterResult result = await _clientRegistrationService.RegisterAsync(input, replaceIfNameExists)
                .ConfigureAwait(false);
            // ReSharper disable once UnusedVariable
            RegistrationData registrationData = RegistrationData;
            return result;
        }

        #endregion

        /// <summary>
        /// Returns true when the string parses as DerivedKeyInfo and the hash check completes, with
        /// result holding that check's outcome. Returns false on any exception, such as non-JSON or
        /// null input, so the caller can fall back to a plain comparison.
        /// </summary>
        private bool TryParsing(string serializedDerivedKey, string password, out bool result)
        {
            DerivedKeyInfo kd;
            
            result = false;

            try
            {
                kd = JObject.Parse(serializedDerivedKey).ToObject<DerivedKeyInfo>(JsonSerializerHelper.DefaultSerializer);
                result = _cryptography.VerifyPasswordHash(password, kd);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// RegistrationData is read synchronously before any task is returned, so the caller blocks
        /// here. An explicitly unregistered client gets a completed null result, while null
        /// registration data is passed on.
        /// </summary>
        public Task<string> GetTeamNameAsync()
        {
            RegistrationData registrationData = RegistrationData;
            if (registrationData is { IsRegistered: false })
                return Task.FromResult<string>(null);
            return GetTeamNameInternalAsync(registrationData);
        }

        private async Task<string> GetTeamNameInternalAsync(RegistrationData registrationData)
        {
            if (registrationData?.IsRegistered == false)
                return null;
            // A random requestId is appended to the query so that each request URL differs.
            var random = new Random();
            // Authenticates as the machine rather than as a user: the MachineGuid and
            // RegistrationToken are joined behind the fixed prefix, encoded as UTF-8 and
            // base64-encoded into a Basic header.
            string credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("siteremote.rpc/{0}:{1}", registrationData.MachineGuid, registrationData.RegistrationToken)));
            JObject result = await InvokeRPCAuthorizationHeaderAsync(string.Format("/SiteRemote/Api/GarmeVan/Machine/GetMachineInfo?requestId={0}", random.Next()), credentials, registrationData).ConfigureAwait(false);
            var machine = result.ToObject<MachineTeam>();
            // Yields null when the response carries no team.
            return machine.Team?.Name;
        }

        /// <summary>
        /// Sends the user's own credentials as Basic authentication, and the server decides which
        /// session user and rights to return.
        /// </summary>
        private async Task<SiteRemoteUser> GetUser(string username, string password, RegistrationData registrationData)
        {
            var random = new Random();
            NetworkCredential credentials = new(username, password);
            JObject result = await InvokeRPCAsync(string.Format("/SiteRemote/Api/GarmeVan/Machine/GetCurrentSessionUser?requestId={0}", random.Next()), credentials, registrationData).ConfigureAwait(false);
            var user = result.ToObject<SiteRemoteUser>();
            return user;
        }

        private async Task<SiteRemoteMachine> GetMachine(string username, string password, RegistrationData registrationData)
        {
            NetworkCredential credentials = new NetworkCredential(username, password);
            JObject result = await InvokeRPCAsync(string.Format("/SiteRemote/MachineTeams/{0}/SiteRemote.Machine/GetMachineInfo", registrationData.MachineGuid), credentials, registrationData)
                .ConfigureAwait(false);
            // Takes the first entry of the "machines" array, giving null when the array is missing
            // or empty.
            SiteRemoteMachine machine = result["machines"]?.ToObject<SiteRemoteMachine[]>()?.FirstOrDefault();
            return machine;
        }

        /// <summary>
        /// The credential cache offers these credentials only for the Basic scheme and this URL.
        /// Any non-success status, network error or body that is not a JSON object surfaces as an
        /// exception to the caller.
        /// </summary>
        private async Task<JObject> InvokeRPCAsync(
            string urlPath,
            NetworkCredential networkCredential,
            RegistrationData registrationData)
        {
            string port = registrationData.WebServicePort == 0 || registrationData.WebServicePort == 443
                ? string.Empty
                : string.Format(":{0}", registrationData.WebServicePort);

            var url = "https://" + registrationData.ServerName + port + urlPath;
            var credentialCache = new CredentialCache();
            credentialCache.Add(new Uri(url), "Basic", networkCredential);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.PreAuthenticate = true;
            request.Credentials = credentialCache;
            request.KeepAlive = false;

            // The callback is attached to this request only, and it accepts any certificate when
            // the registration data turns validation off.
            if (!registrationData.ValidateServerCertificate)
                request.ServerCertificateValidationCallback += delegate { return true; };

            using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string data = await reader.ReadToEndAsync().ConfigureAwait(false);
                return JObject.Parse(data);
            }
        }

        /// <summary>
        /// Unlike InvokeRPCAsync, this sets the Authorization header directly from the given string
        /// instead of using a credential cache, and otherwise builds the URL and parses the
        /// response the same way.
        /// </summary>
        private async Task<JObject> InvokeRPCAuthorizationHeaderAsync(string urlPath, string authorizationHeader, RegistrationData registrationData)
        {
            string port = registrationData.WebServicePort == 0 || registrationData.WebServicePort == 443
                ? string.Empty
                : string.Format(":{0}", registrationData.WebServicePort);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + registrationData.ServerName + port + urlPath);
            request.KeepAlive = false;
            request.Headers["Authorization"] = authorizationHeader;

            if (!registrationData.ValidateServerCertificate)
                request.ServerCertificateValidationCallback += delegate { return true; };

            using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
            using (Stream stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string data = await reader.ReadToEndAsync().ConfigureAwait(false);
                return JObject.Parse(data);
            }
        }

        /// <summary>
        /// Polls the task before each 300 ms sleep, for at most ten checks, about 3 s in all. For
        /// example, a task finishing at 700 ms is seen on the fourth check, at 900 ms. A task
        /// finishing during the last sleep counts as timed out and keeps running.
        /// GetAwaiter().GetResult() rethrows the task's own exception rather than an
        /// AggregateException.
        /// </summary>
        private static bool TryGetResult<T>(Func<Task<T>> function, out T result) where T: class
        {
            Task<T> task = Task.Run(function);

            for (var i = 0; i < 10; i++)
            {
                if (task.IsCompleted)
                {
                    result = task.GetAwaiter().GetResult();
                    return true;
                }

                Thread.Sleep(300);
            }

            result = default;
            return false;
        }

        /// <summary>
        /// Non-generic twin of the method above, with the same timing and exception behaviour.
        /// </summary>
        private static bool TryGetResult(Func<Task> function)
        {
            Task task = Task.Run(function);

            for (var i = 0; i < 10; i++)
            {
                if (task.IsCompleted)
                {
                    task.GetAwaiter().GetResult();
                    return true;
                }

                Thread.Sleep(300);
            }

            return false;
        }

        /// <summary>
        /// Runs Initialize on the thread pool, so its blocking wait for registration data does not
        /// hold the caller.
        /// </summary>
        public Task InitializeAsync()
        {
            return Task.Run(Initialize);
        }

        /// <summary>
        /// Blocks until registration data is available, logs a warning when certificate validation
        /// is off, then writes three geo-position settings to the blackboard. IsInitialized becomes
        /// true only if every step succeeds.
        /// </summary>
        public void Initialize()
        {
            // ReSharper disable once SuggestVarOrType_BuiltInTypes
            var config = _container.Resolve<GarmeVanConfig>().RemoteClient.GeoPosition;
            var registrationData = RegistrationData;

            // Reads the property again rather than the local variable, which performs a second
            // blocking fetch from the service.
            if (!RegistrationData.ValidateServerCertificate)
                _logger.Warn($"The GarmeVan client lost the connection to {registrationData.ServerName}. Please repair it.");

            Blackboard.SetValueByKey(
                Dralevio.Longinus.Common.Blackboard.k_ClassPath<
                    Dralevio.Longinus.Common.Blackboard.CtS.SiteRemote.GeoPosition.UpdateOnlyIfMoved>.FN,
                config.UpdateLastPosition);
            
            Blackboard.SetValueByKey(
                Dralevio.Longinus.Common.Blackboard.k_ClassPath<
                    Dralevio.Longinus.Common.Blackboard.CtS.SiteRemote.GeoPosition.UpdateLogging>.FN,
                config.EnableLogging);
            
            Blackboard.SetValueByKey(
                Dralevio.Longinus.Common.Blackboard.k_ClassPath<
                    Dralevio.Longinus.Common.Blackboard.CtS.SiteRemote.GeoPosition.UpdateIntervalInSeconds>.FN,
                config.UpdateIntervalInSeconds);

            IsInitialized = true;
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            private set => _isInitialized = value;
        }

        #endregion
    }
}

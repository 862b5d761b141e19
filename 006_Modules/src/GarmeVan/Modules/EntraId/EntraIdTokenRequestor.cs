/*
 * Runs an interactive Entra ID sign-in. It launches a helper Electron process under a watchdog and
 * exposes this object to that process through a named-pipe JSON-RPC server. RequestUserAsync
 * builds an instance from Settings. StartAsync first resolves the server's host, port and login
 * URL, then starts the pipe server and the watchdog, and waits on one TaskCompletionSource. The
 * helper calls back through the RPC members to read the login URL and texts, report its window and
 * user activity, and finally report an error or the chosen user with a token, which is rechecked
 * against the server before a Result is produced. If the watchdog finishes or the cancellation
 * token fires, the task ends with an empty, cancelled Result; whichever completion comes first
 * wins.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.SiteRemote;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Windows.NetPipes;

namespace GarmeVan.Modules.EntraId;

/// <summary>
/// The helper process reaches this object under the RPC name "entraIdTokenRequestor" once
/// StartAsync registers it with the pipe server.
/// </summary>
[RPC("entraIdTokenRequestor")]
public class EntraIdTokenRequestor
{
    /// <summary>
    /// Inputs for one sign-in run. Host, port, certificate handling, string lookup and registration
    /// data come through the constructor; team name, callbacks, logger and cancellation token are
    /// public fields set afterwards, before RequestUserAsync is called.
    /// </summary>
    public class Settings
    {
        private readonly string hostData;

        private readonly int portData;

        private readonly bool ignoreCertificateErrorsData;

        public string TeamName;

        /// <summary>
        /// Answers the string IDs the helper asks for through GetString; GetString calls it without
        /// a null check, so it must be supplied.
        /// </summary>
        private readonly Func<string, string> getStringData;

        /// <summary>
        /// Optional; called with the window handle the helper reports, and skipped when null.
        /// </summary>
        public Action<long> WindowCreated;

        public ILogger Logger;

        /// <summary>
        /// Optional; called each time the helper reports user interaction, and skipped when null.
        /// </summary>
        public Action OnUserInteractionDetected;

        /// <summary>
        /// Chooses the resolution path in FillAuthenticationUrlAsync: when set, both host and port
        /// may be replaced by the machine host lookup; when null, only the host is validated and
        /// the configured port is kept.
        /// </summary>
        public RegistrationData RegistrationData;

        /// <summary>
        /// Registered in StartAsync to cancel the wait and passed to every HTTP and domain lookup
        /// call; a default token never fires.
        /// </summary>
        public CancellationToken CancellationToken;

        public string Host => hostData;

        public int Port => portData;

        public bool IgnoreCertificateErrors => ignoreCertificateErrorsData;

        public Func<string, string> GetString => getStringData;

        public Settings(string host, int port, bool ignoreCertificateErrors, Func<string, string> getString, RegistrationData registrationData)
        {
            portData = port;
            ignoreCertificateErrorsData = ignoreCertificateErrors;
            hostData = host;
            getStringData = getString;
            RegistrationData = registrationData;
        }
    }

    /// <summary>
    /// Identity fields shared by the helper's input and the final user; Id is the only field used
    /// to match a selected user against the server's list.
    /// </summary>
    public abstract class UserBase
    {
        private string userNameData;

        private string teamNameData;

        private int idData;

        public string UserName
        {
            get
            {
                return userNameData;
            }
            set
            {
                userNameData = value;
            }
        }

        public string TeamName
        {
            get
            {
                return teamNameData;
            }
            set
            {
                teamNameData = value;
            }
        }

        public int Id
        {
            get
            {
                return idData;
            }
            set
            {
                idData = value;
            }
        }
    }

    /// <summary>
    /// A user as the helper reports it, with rights given as names rather than enum values.
    /// </summary>
    public class UserInput : UserBase
    {
        private string[] userRightsData;

        /// <summary>
        /// Names are parsed case-insensitively by User(UserInput); names that do not parse are
        /// dropped there.
        /// </summary>
        public string[] UserRights
        {
            get
            {
                return userRightsData;
            }
            set
            {
                userRightsData = value;
            }
        }
    }

    /// <summary>
    /// A user built either from the server response or from helper input, with rights expanded into
    /// an array of enum members.
    /// </summary>
    public class User : UserBase
    {
        private SiteRemoteUserRights[] userRightsData;

        public SiteRemoteUserRights[] UserRights
        {
            get
            {
                return userRightsData;
            }
            set
            {
                userRightsData = value;
            }
        }

        /// <summary>
        /// Builds a user from the server DTO. Team is a struct, so a missing team leaves TeamName
        /// null rather than throwing.
        /// </summary>
        public User(GetUsersByJwtTokenResponse.UserDto userDto)
        {
            base.UserName = userDto.UserName;
            base.Id = userDto.Id;
            base.TeamName = userDto.Team.Name;
            // For a zero mask, (0 & right) == right holds only for a member whose value is zero,
            // so this branch keeps such a member, if the enum defines one, out of the result.
            if (userDto.RightsMask == 0)
            {
                UserRights = Array.Empty<SiteRemoteUserRights>();
            }
            else
            {
                // Keeps every defined member whose bits all lie inside the mask, so composite
                // members are listed alongside single bits. For example, if members had values 1,
                // 2 and 4, a mask of 5 would yield the members for 1 and 4.
                UserRights = ((SiteRemoteUserRights[])Enum.GetValues(typeof(SiteRemoteUserRights))).Where((SiteRemoteUserRights right) => (userDto.RightsMask & right) == right).ToArray();
            }
        }

        /// <summary>
        /// Builds a user from helper input; input.UserRights must be non-null because the query
        /// enumerates it.
        /// </summary>
        public User(UserInput input)
        {
            base.Id = input.Id;
            base.TeamName = input.TeamName;
            base.UserName = input.UserName;
            // A name that fails to parse becomes default (zero) and is then filtered out, as is
            // any name that parses to zero. Enum.TryParse also accepts numeric text and
            // comma-separated names, so "2" or "A, B" parse to their combined value.
            UserRights = (from name in input.UserRights
                          select (!Enum.TryParse<SiteRemoteUserRights>(name, ignoreCase: true, out var result)) ? default(SiteRemoteUserRights) : result into right
                          where right != 0
                          select right).ToArray();
        }
    }

    /// <summary>
    /// Outcome returned to the caller of RequestUserAsync: the token, the matched user and the
    /// configured server host, or an empty instance when the run was cancelled.
    /// </summary>
    public class Result
    {
        private string serverHostData;

        private string tokenData;

        private User userData;

        public string ServerHost
        {
            get
            {
                return serverHostData;
            }
            set
            {
                serverHostData = value;
            }
        }

        public string Token
        {
            get
            {
                return tokenData;
            }
            set
            {
                tokenData = value;
            }
        }

        public User User
        {
            get
            {
                return userData;
            }
            set
            {
                userData = value;
            }
        }

        /// <summary>
        /// True whenever User is null. Cancel produces such an empty Result, and the success path
        /// always sets a non-null User.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                if (User == null)
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Shape of the server's GetUsersByJwtToken JSON, filled by JToken.ToObject. It is a value type
    /// with member-wise equality, text output and deconstruction.
    /// </summary>
    public struct GetUsersByJwtTokenResponse : IEquatable<GetUsersByJwtTokenResponse>
    {
        [Serializable]
        public struct TeamDto : IEquatable<TeamDto>
        {
            private int idData;

            private string nameData;

            public TeamDto(int Id, string Name)
            {
                idData = Id;
                nameData = Name;
            }

            public int Id
            {
                readonly get
                {
                    return idData;
                }
                set
                {
                    idData = value;
                }
            }

            public string Name
            {
                readonly get
                {
                    return nameData;
                }
                set
                {
                    nameData = value;
                }
            }

            public readonly override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder("TeamDto");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            private readonly bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Id");
                builder.Append(" = ");
                builder.Append(Id.ToString());
                builder.Append(", ");
                builder.Append("Name");
                builder.Append(" = ");
                builder.Append((object?)Name);
                return true;
            }

            public static bool operator !=(TeamDto left, TeamDto right)
            {
                return !(left == right);
            }

            public static bool operator ==(TeamDto left, TeamDto right)
            {
                return left.Equals(right);
            }

            public readonly override int GetHashCode()
            {
                // Combines the field hashes by multiplying the running value by a fixed constant
                // and adding the next hash; a null Name contributes 0 through the default
                // comparer.
                return EqualityComparer<int>.Default.GetHashCode(Id) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            }

            public readonly override bool Equals(object? obj)
            {
                if (obj is TeamDto other)
                {
                    return Equals(other);
                }
                return false;
            }

            public readonly bool Equals(TeamDto other)
            {
                if (EqualityComparer<int>.Default.Equals(Id, other.Id))
                {
                    return EqualityComparer<string>.Default.Equals(Name, other.Name);
                }
                return false;
            }

            public readonly void Deconstruct(out int Id, out string Name)
            {
                Id = this.Id;
                Name = this.Name;
            }
        }

        /// <summary>
        /// One user entry of the response; RightsMask holds the combined rights bits that User
        /// expands into separate members.
        /// </summary>
        [Serializable]
        public struct UserDto : IEquatable<UserDto>
        {
            private int idData;

            private string userNameData;

            private TeamDto teamData;

            private SiteRemoteUserRights userRightsData;

            public UserDto(int Id, string UserName, TeamDto Team, SiteRemoteUserRights RightsMask)
            {
                idData = Id;
                userNameData = UserName;
                teamData = Team;
                userRightsData = RightsMask;
            }

            public int Id
            {
                readonly get
                {
                    return idData;
                }
                set
                {
                    idData = value;
                }
            }

            public string UserName
            {
                readonly get
                {
                    return userNameData;
                }
                set
                {
                    userNameData = value;
                }
            }

            public TeamDto Team
            {
                readonly get
                {
                    return teamData;
                }
                set
                {
                    teamData = value;
                }
            }

            public SiteRemoteUserRights RightsMask
            {
                readonly get
                {
                    return userRightsData;
                }
                set
                {
                    userRightsData = value;
                }
            }

            /// <summary>
            /// True only when every bit of the requested rights is set. For example, with mask
            /// 0b0110, asking for 0b0010 gives true and 0b0011 gives false; asking for zero always
            /// gives true.
            /// </summary>
            public bool HasRights(SiteRemoteUserRights rights)
            {
                return (RightsMask & rights) == rights;
            }

            public readonly override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder("UserDto");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            private readonly bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Id");
                builder.Append(" = ");
                builder.Append(Id.ToString());
                builder.Append(", ");
                builder.Append("UserName");
                builder.Append(" = ");
                builder.Append((object?)UserName);
                builder.Append(", ");
                builder.Append("Team");
                builder.Append(" = ");
                builder.Append(Team.ToString());
                builder.Append(", ");
                builder.Append("RightsMask");
                builder.Append(" = ");
                builder.Append(RightsMask.ToString());
                return true;
            }

            public static bool operator !=(UserDto left, UserDto right)
            {
                return !(left == right);
            }

            public static bool operator ==(UserDto left, UserDto right)
            {
                return left.Equals(right);
            }

            public readonly override int GetHashCode()
            {
                // Chains the same multiply-and-add step across all four fields in declaration
                // order, so the hash depends on field order as well as values.
                return ((EqualityComparer<int>.Default.GetHashCode(Id) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserName)) * -1521134295 + EqualityComparer<TeamDto>.Default.GetHashCode(Team)) * -1521134295 + EqualityComparer<SiteRemoteUserRights>.Default.GetHashCode(RightsMask);
            }

            public readonly override bool Equals(object? obj)
            {
                if (obj is UserDto other)
                {
                    return Equals(other);
                }
                return false;
            }

            public readonly bool Equals(UserDto other)
            {
                if (EqualityComparer<int>.Default.Equals(Id, other.Id) && EqualityComparer<string>.Default.Equals(UserName, other.UserName) && EqualityComparer<TeamDto>.Default.Equals(Team, other.Team))
                {
                    return EqualityComparer<SiteRemoteUserRights>.Default.Equals(RightsMask, other.RightsMask);
                }
                return false;
            }

            public readonly void Deconstruct(out int Id, out string UserName, out TeamDto Team, out SiteRemoteUserRights RightsMask)
            {
                Id = this.Id;
                UserName = this.UserName;
                Team = this.Team;
                RightsMask = this.RightsMask;
            }
        }

        private UserDto[] usersData;

        public UserDto[] Users
        {
            readonly get
            {
                return usersData;
            }
            set
            {
                usersData = value;
            }
        }

        public GetUsersByJwtTokenResponse(UserDto[] Users)
        {
            usersData = Users;
        }

        public readonly override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("GetUsersByJwtTokenResponse");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Users");
            builder.Append(" = ");
            // StringBuilder.Append(object) writes the array's ToString, which is its type name
            // rather than the entries.
            builder.Append(Users);
            return true;
        }

        public static bool operator !=(GetUsersByJwtTokenResponse left, GetUsersByJwtTokenResponse right)
        {
            return !(left == right);
        }

        public static bool operator ==(GetUsersByJwtTokenResponse left, GetUsersByJwtTokenResponse right)
        {
            return left.Equals(right);
        }

        public readonly override int GetHashCode()
        {
            // The default comparer for arrays compares references, so the hash and equality of
            // this struct depend on the array instance, not on its contents.
            return EqualityComparer<UserDto[]>.Default.GetHashCode(usersData);
        }

        public readonly override bool Equals(object obj)
        {
            if (obj is GetUsersByJwtTokenResponse other)
            {
                return Equals(other);
            }
            return false;
        }

        public readonly bool Equals(GetUsersByJwtTokenResponse other)
        {
            // Two responses are equal only when they hold the same array instance, or both hold
            // null.
            return EqualityComparer<UserDto[]>.Default.Equals(usersData, other.usersData);
        }

        public readonly void Deconstruct(out UserDto[] Users)
        {
            Users = this.Users;
        }
    }

    /// <summary>
    /// Fixed for the lifetime of this instance; each instance serves exactly one sign-in.
    /// </summary>
    private readonly Settings settings;

    /// <summary>
    /// The single completion point awaited by StartAsync. Every completion path uses TrySet, so the
    /// first report, error or cancellation decides the result and later ones are ignored.
    /// </summary>
    private readonly TaskCompletionSource<Result> tsc = new TaskCompletionSource<Result>();

    /// <summary>
    /// Set by FillAuthenticationUrlAsync before the pipe server starts, so the helper never reads
    /// it unset.
    /// </summary>
    private string authenticationUrlData;

    /// <summary>
    /// Built alongside the login URL from the same resolved host and port; GetUsersByJwtTokenAsync
    /// depends on it being set.
    /// </summary>
    private string getUsersByJwtTokenUrl;

    /// <summary>
    /// Marked for client-side caching, so the helper may keep the first value it reads.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.Client)]
    public string TeamName =>settings.TeamName;
    [JsonRPC.RPC(cache = CacheType.Client)]
    public string AuthenticationUrl
    {
        get
        {
            return authenticationUrlData;
        }
        private set
        {
            authenticationUrlData = value;
        }
    }
    [JsonRPC.RPC(cache = CacheType.Client)]
    public ILogger Logger =>settings.Logger;
    [JsonRPC.RPC(cache = CacheType.Client)]
    public bool IgnoreCertificateErrors =>settings.IgnoreCertificateErrors;

    /// <summary>
    /// Private so that instances come only from RequestUserAsync; the completion source cannot be
    /// reset, so an instance cannot be started twice.
    /// </summary>
    private EntraIdTokenRequestor(Settings settings)
    {
        this.settings = settings;
    }

    private async Task<Result> StartAsync()
    {
        // Resolution runs before any server or process exists, so a failure here propagates to the
        // caller without starting the helper.
        await FillAuthenticationUrlAsync();
        string serverName = MessageServerNames.EntraIdTokenRequestor();
        // The helper is looked for in an "EntraIdAuthenticationProvider" folder beside the entry
        // assembly.
        ElectronProcessHelper elh = new ElectronProcessHelper(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "EntraIdAuthenticationProvider"))
        {
            AddDefaultPreloadScript = false
        };
        // The helper receives the same pipe name that the message server below listens on, which
        // is how it reaches this object.
        elh.AdditionalElectronArguments.Add("--pipe=" + serverName);
        // The helper is started as a child process under heartbeat supervision, using the Electron
        // path, arguments and working directory from the helper object.
        WatchdogConfig config = new WatchdogConfig
        {
            PingBehavior = new PingBehaviorConfig
            {
                PingType = PingType.Heartbeat
            },
            Process = new ProcessConfig
            {
                FilePath = elh.ElectronFilePath,
                Arguments = elh.Arguments,
                WorkingDirectory = elh.WorkingDir,
                ReportStandardOut = elh.RedirectStandardOutput,
                ReportStandardError = elh.RedirectStandardError,
                StartAsChildProcess = true,
                UseShellExecute = false
            }
        };
        using MessageServer server = NetPipeServer.MessageServer(serverName);
        // This object is registered before Start so that the helper's first calls find their
        // handlers.
        server.Handler.RegisterInstance(this);
        server.Start();
        using GarmeVan.Watchdog.Watchdog watchdog = new GarmeVan.Watchdog.Watchdog();
        // If the helper ends before it reports anything, the run completes as cancelled; if a
        // result or error was already set, this has no effect.
        watchdog.Finished += delegate
        {
            Cancel();
        };
        watchdog.Start(config);
        // If the token is already cancelled, Register runs Cancel at once, so the await below
        // finishes straight away.
        settings.CancellationToken.Register(Cancel);
        // The using declarations dispose the watchdog and the server only after this await
        // completes.
        return await tsc.Task;
    }

    /// <summary>
    /// Entry point: returns a Result (check IsCancelled) or throws the exception from a reported
    /// error, a failed lookup or a rejected selection.
    /// </summary>
    public static async Task<Result> RequestUserAsync(Settings settings)
    {
        EntraIdTokenRequestor entraIdTokenRequestor = new EntraIdTokenRequestor(settings);
        return await entraIdTokenRequestor.StartAsync();
    }

    /// <summary>
    /// Resolves where the login page and user API live, then stores both URLs.
    /// </summary>
    private async Task FillAuthenticationUrlAsync()
    {
        var port = settings.Port;
        var host = settings.Host;
        string domainIdentifier;
        if (settings.RegistrationData != null)
        {
            // Registration data lets the machine host lookup replace both host and port.
            var machineHostInfo = await RemoteServerDomainChecker.GetMachineHostInfoAsync(host, port, settings.IgnoreCertificateErrors, settings.RegistrationData, settings.CancellationToken);
            host = machineHostInfo.Host;
            port = machineHostInfo.Port;
            domainIdentifier = machineHostInfo.DomainIdentifier;
        }
        else
        {
            // Only the host and domain identifier come from validation; the configured port is
            // kept.
            var validatedHost = await RemoteServerDomainChecker.ValidateHostNameAsync(host, port, settings.IgnoreCertificateErrors, settings.CancellationToken);
            host = validatedHost.Host;
            domainIdentifier = validatedHost.DomainIdentifier;
        }
        var locationStateAndRelativeUrl = await RemoteServerDomainChecker.GetDomainInfoAsync(domainIdentifier, host, port, settings.IgnoreCertificateErrors, settings.CancellationToken);
        AuthenticationUrl = string.Format("https://{0}:{1}{2}", host, port, locationStateAndRelativeUrl.LoginRelativeUrl);
        getUsersByJwtTokenUrl = string.Format("https://{0}:{1}/api/SiteRemoteUser/GetUsersByJwtToken", host, port);
    }

    /// <summary>
    /// Called by the helper over RPC and by CompleteUserSelectionAsync. Returns null on a
    /// non-success status and throws on network errors, timeouts or cancellation.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.None)]
    public async Task<User[]> GetUsersByJwtTokenAsync(string token)
    {
        // When IgnoreCertificateErrors is set, the callback accepts any server certificate;
        // otherwise null leaves the default validation in place.
        HttpClientHandler handler = new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Automatic,
            ServerCertificateCustomValidationCallback = (settings.IgnoreCertificateErrors ? ((Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool>)((HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors) => true)) : null)
        };
        using HttpClient client = new HttpClient(handler);
        // HttpClient throws TaskCanceledException if the request takes longer than 5 seconds.
        client.Timeout = TimeSpan.FromSeconds(5.0);
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, getUsersByJwtTokenUrl);
        // The token the helper obtained is sent as a Bearer token; the server answers with the
        // users it maps to that token.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, settings.CancellationToken);
        // A refused token or server error yields null, which CompleteUserSelectionAsync treats as
        // "no matching user".
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }
        string date = await response.Content.ReadAsStringAsync();
        // Converts each DTO into a User with expanded rights; if the JSON has no Users array,
        // Select throws and the caller's catch reports it.
        return ((JToken)JObject.Parse(date)).ToObject<GetUsersByJwtTokenResponse>().Users.Select((GetUsersByJwtTokenResponse.UserDto userDto) => new User(userDto)).ToArray();
    }

    /// <summary>
    /// Forwards the lookup to Settings.GetString so the helper can show texts supplied by the
    /// caller.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.None)]
    public string GetString(string stringId)
    {
        return settings.GetString(stringId);
    }

    /// <summary>
    /// Returns to the helper at once; the outcome reaches the caller only through the completion
    /// source.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.None)]
    public void ReportUserSelection(string jswToken, UserInput selectedUser)
    {
        _ = CompleteUserSelectionAsync(jswToken, selectedUser);
    }

    /// <summary>
    /// Checks the helper's choice against the server before accepting it, so the result never
    /// carries a user the token does not map to.
    /// </summary>
    private async Task CompleteUserSelectionAsync(string jswToken, UserInput selectedUser)
    {
        try
        {
            User[] users = await GetUsersByJwtTokenAsync(jswToken);
            // Matching uses Id alone. A null selection, a failed request or an Id not in the list
            // all lead to null.
            User user = (selectedUser == null || users == null) ? null : users.FirstOrDefault((User candidate) => candidate.Id == selectedUser.Id);
            if (user == null)
            {
                tsc.TrySetException(new Exception("The selected user is not available for the provided token."));
                return;
            }
            Result result = new Result
            {
                Token = jswToken,
                User = user,
                ServerHost = settings.Host
            };
            tsc.TrySetResult(result);
        }
        catch (Exception ex)
        {
            tsc.TrySetException(ex);
        }
    }

    /// <summary>
    /// Passes the helper's window handle to the optional WindowCreated callback.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.None)]
    public void ReportWindowCreated(long windowHandle)
    {
        Action<long> windowCreated = settings.WindowCreated;
        if (windowCreated != null)
        {
            windowCreated(windowHandle);
        }
    }

    /// <summary>
    /// Fails the run with the helper's error code and name; this is ignored if the run has already
    /// completed.
    /// </summary>
    [JsonRPC.RPC(cache = CacheType.None)]
    public void ReportError(int errorCode, string errorName)
    {
        tsc.TrySetException(new Exception(string.Format("EntheID error. Code {0}, Description {1}.", errorCode, errorName)));
    }

    /// <summary>
    /// Forwards activity reported by the helper to the optional OnUserInteractionDetected callback.
    /// </summary>
    [JsonRPC.RPC(null, CacheType.None, true, false)]
    public void ReportUserInteraction()
    {
        Action onUserInteractionDetected = settings.OnUserInteractionDetected;
        if (onUserInteractionDetected != null)
        {
            onUserInteractionDetected();
        }
    }

    /// <summary>
    /// Completes with an empty Result, which reads as IsCancelled; it has no effect if the run has
    /// already completed.
    /// </summary>
    private void Cancel()
    {
        tsc.TrySetResult(new Result());
    }
}

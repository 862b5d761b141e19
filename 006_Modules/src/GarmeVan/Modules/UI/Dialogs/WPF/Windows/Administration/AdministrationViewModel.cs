/*
 * Drives the administration login dialog. At start-up it picks one of four login view models, runs
 * each login through whichever one is active, and keeps the result in Rights. InitializeAsync
 * probes a registered site remote server to decide whether the Entra ID, site remote or GarmeVan
 * login starts active, then ends initialization, which raises Initialized. Failed logins feed a
 * throttle kept in two storage entries: LockUser records failure ticks, CheckLock decides whether
 * recent failures warrant a 30 second lock, and a one-second DispatcherTimer counts
 * RemainingSecondsForLock down to zero. AllowUserInteraction combines the lock, login, blocked and
 * initializing flags for the view, and successes and failures are written to the audit logger
 * through LogAudit.
 */
#pragma warning disable 169
#pragma warning disable 108
#pragma warning disable 1591

using DryIoc;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
    /// <summary>
    /// The constructor leaves the dialog initializing, so AllowUserInteraction stays false until
    /// InitializeAsync clears IsInitializing.
    /// </summary>
    public class AdministrationViewModel : GarmeVan.Modules.UI.Dialogs.Base.GarmeVanWindowViewModelBase
    {
        /// <summary>
        /// Serves as both the size of the failure window and the lock threshold: LockUser keeps at
        /// most this many failure ticks, and CheckLock locks only once this many are stored.
        /// </summary>
        private const int maxAttempts = 3;
        /// <summary>
        /// Holds a JArray of failure times as UTC DateTime ticks, oldest first, and starts as an
        /// empty array.
        /// </summary>
        private readonly GarmeVan.Modules.Contracts.Storage.IStorageEntry _failedLoginStorage;
        /// <summary>
        /// Holds the ticks of the UTC moment a lock began. The default of 0 ticks lies far in the
        /// past, so CheckLock treats it as no recent lock.
        /// </summary>
        private readonly GarmeVan.Modules.Contracts.Storage.IStorageEntry _lastLockoutTimeStorage;
        private readonly DryIoc.IContainer _container;
        private readonly GarmeVan.Modules.Contracts.Logger.ILogger _auditLogger;
        /// <summary>
        /// Shared by InitializeAsync and Login so that CancelPendingOperations can stop both. It is
        /// created once and never replaced.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Replaced on every StartLockTimer call. The previous timer is stopped first, so only one
        /// timer updates RemainingSecondsForLock.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _resetLockTimeoutTimer;
        private string _errorText;
        private bool _isInitializing;
        private bool _isBlocked;
        private bool _isCapsLockActive;
        private bool _isLoggingIn;
        private int _remainingSecondsForLock;
        private GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.AdministrationRights _rights;
        /// <summary>
        /// Read and written only through the Get/Set and Invoke methods below.
        /// </summary>
        private System.Action _closeValueActions;
        private System.Action<long> _adFailedActions;
        private string _siteRemoteHostError;
        private bool _canSwitchToSiteRemoteLogin;
        private bool _canSwitchToSiteRemoteEntraIdLogin;
        private bool _hasSiteRemote;
        private readonly GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.AdministrationViewModel.StringsViewModel _strings;
        private readonly GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.SiteRemoteLoginViewModel _siteRemoteLogin;
        private readonly GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.GarmeVanLoginViewModel _garmeVanLogin;
        private readonly GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.LocalAdminLoginViewModel _localAdminLogin;
        private readonly GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.EntraIdLoginViewModel _entraIdLogin;
        /// <summary>
        /// Keeps the order GarmeVan, site remote, local admin, Entra ID, as built in the
        /// constructor.
        /// </summary>
        private GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.BaseLoginViewModel[] _loginViewModels;
        private GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.BaseLoginViewModel _activeLoginViewModel;
        /// <summary>
        /// Builds each child with DryIoc's New. The Made.Of rule gives any constructor parameter of
        /// type AdministrationViewModel this instance, and any GetStringOptions parameter the same
        /// options this view model uses. As a result, every login view model shares the parent and
        /// its string options.
        /// </summary>
        public AdministrationViewModel(DryIoc.IContainer container, GarmeVan.Modules.Contracts.Environment.IEnvironment environment,
            GarmeVan.Modules.Contracts.Localization.ILocalization localization, GarmeVan.Modules.Contracts.Storage.IStorage storage,
            GarmeVan.Modules.Contracts.Logger.ILogger logger)
            : base(environment, localization, new GarmeVan.Modules.Contracts.Localization.GetStringOptions())
        {
            _container = container;
            _auditLogger = logger;
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // Finds or creates the storage entries with defaults, so a fresh store starts with no
            // failures and no lock.
            _failedLoginStorage = storage.FindOrCreate("AdministrationViewModel.FailedLogins", new Newtonsoft.Json.Linq.JArray(), true);
            _lastLockoutTimeStorage = storage.FindOrCreate("AdministrationViewModel.LastLockoutTime", 0L, true);
            _strings = new StringsViewModel(environment, localization, stringOptions);
            var parameters = Made.Of(parameters: Parameters.Of.Type<AdministrationViewModel>(_ => this).Type<GarmeVan.Modules.Contracts.Localization.GetStringOptions>(_ => stringOptions));
            _siteRemoteLogin = container.New<SiteRemoteLoginViewModel>(parameters);
            _garmeVanLogin = container.New<GarmeVanLoginViewModel>(parameters);
            _localAdminLogin = container.New<LocalAdminLoginViewModel>(parameters);
            _entraIdLogin = container.New<EntraIdLoginViewModel>(parameters);
            _loginViewModels = new BaseLoginViewModel[] { _garmeVanLogin, _siteRemoteLogin, _localAdminLogin, _entraIdLogin };
            // Set on the field directly, so no Initialized event or change notification fires
            // during construction.
            _isInitializing = true;
        }

        internal System.Action GetInitializedCallback() {
            return _closeValueActions;
        }
        
        internal void SetInitializedCallback(System.Action value) {
            _closeValueActions = value;
        }
        
        internal System.Action<long> GetLockoutCallback() {
            return _adFailedActions;
        }
        
        internal void SetLockoutCallback(System.Action<long> value) {
            _adFailedActions = value;
        }
        
        public event GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.AdministrationViewModel.AdministrationViewModelInitializedEventHandler Initialized;
        
        /// <summary>
        /// The order of steps matters. The site remote flags must be settled before one login view
        /// model is activated, and IsInitializing is cleared last because that raises Initialized
        /// and re-enables interaction. If no ISiteRemote resolves, or the container is null, the
        /// method returns early; IsInitializing then stays true and no login view model is
        /// activated.
        /// </summary>
        public async System.Threading.Tasks.Task InitializeAsync() {
            var siteRemote = this._container?.Resolve<GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote>();
            if (siteRemote is null)
            {
                return;
            }
            var remoteFactor = siteRemote.RegistrationData;
            HasSiteRemote = remoteFactor.IsRegistered;
            OnPropertyChanged(nameof(HasNotSiteRemote));
            if (HasSiteRemote)
            {
                GarmeVan.SiteRemote.RemoteServerDomainChecker.GetMachineHostInfoResult remoteServerHostInfoResult = null;
                // Any exception or an invalid result here is swallowed and leaves the result null,
                // so the next request falls back to the registered server name and port.
                try
                {
                    remoteServerHostInfoResult = await GarmeVan.SiteRemote.RemoteServerDomainChecker.GetMachineHostInfoAsync(remoteFactor.ServerName, remoteFactor.Port, !remoteFactor.ValidateServerCertificate, remoteFactor, _cancellationTokenSource.Token);
                    if (remoteServerHostInfoResult is not null && !remoteServerHostInfoResult.IsValid)
                    {
                        remoteServerHostInfoResult = null;
                    }
                }
                catch (System.Exception)
                {
                }
                // Not wrapped in a try, so a failure of this request, cancellation included,
                // propagates to the caller of InitializeAsync.
                GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult remoteServerInfoResult = await GarmeVan.SiteRemote.RemoteServerDomainChecker.RequestHostInformation(remoteServerHostInfoResult?.Host ?? remoteFactor.ServerName, remoteServerHostInfoResult?.Port ?? remoteFactor.Port, !remoteFactor.ValidateServerCertificate, _cancellationTokenSource.Token);
                // Entra ID login is offered only for a host with no invalid reason that reports
                // Entra ID; otherwise the plain site remote login is offered. So when a site
                // remote is registered, exactly one of the two flags is true. Example: a Timeout
                // reason yields false for Entra ID, true for site remote, and the timeout error
                // text below.
                CanSwitchToSiteRemoteEntraIdLogin = remoteServerInfoResult.InvalidHostReason == GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.None && remoteServerInfoResult.IsEntraId;
                CanSwitchToSiteRemoteLogin = !CanSwitchToSiteRemoteEntraIdLogin;
                // Each of the four known invalid reasons maps to a localized message, and any
                // other reason clears the error.
                switch (remoteServerInfoResult.InvalidHostReason)
                {
                    case GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.InvalidHost:
                        SiteRemoteHostError = GetString("AdministrationViewModel.siteRemoteInvalid");
                        break;
                    case GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.Timeout:
                        SiteRemoteHostError = GetString("AdministrationViewModel.siteRemoteTimeout");
                        break;
                    case GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.InstanceConflict:
                        SiteRemoteHostError = GetString("AdministrationViewModel.siteRemoteInstanceConflict");
                        break;
                    case GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.IncompatibleVersion:
                        SiteRemoteHostError = GetString("AdministrationViewModel.siteRemoteCompatibility");
                        break;
                    default:
                        SiteRemoteHostError = null;
                        break;
                }
                // The setters of these properties raise no notifications, so the derived values
                // are announced here.
                OnPropertyChanged(nameof(HasNoSiteRemoteHostError));
                OnPropertyChanged(nameof(HasSiteRemoteHostError));
                OnPropertyChanged(nameof(SiteRemoteHostError));
                OnPropertyChanged(nameof(CanNotSwitchToSiteRemoteEntraIdLogin));
                OnPropertyChanged(nameof(CanNotSwitchToSiteRemoteLogin));
            }
            // With no registered site remote, both switch flags stay false and the GarmeVan login
            // becomes active.
            if (CanSwitchToSiteRemoteEntraIdLogin) {
                EntraIdLogin.IsActive = true;
            }
            else if (CanSwitchToSiteRemoteLogin) {
                SiteRemoteLogin.IsActive = true;
            }
            else
            {
                GarmeVanLogin.IsActive = true;
            }
            IsInitializing = false;
        }
        
        public string SiteRemoteHostError
        {
            get {
                return _siteRemoteHostError;
            }
            private set {
                _siteRemoteHostError = value;
            }
        }
        
        public bool HasSiteRemoteHostError
        {
            get => SiteRemoteHostError is not null;
        }
        
        public bool HasNoSiteRemoteHostError
        {
            get => !HasSiteRemoteHostError;
        }
        
        public bool CanSwitchToSiteRemoteLogin
        {
            get {
                return _canSwitchToSiteRemoteLogin;
            }
            private set {
                _canSwitchToSiteRemoteLogin = value;
            }
        }
        
        public bool CanNotSwitchToSiteRemoteLogin
        {
            get => !CanSwitchToSiteRemoteLogin;
        }
        
        public bool CanSwitchToSiteRemoteEntraIdLogin
        {
            get {
                return _canSwitchToSiteRemoteEntraIdLogin;
            }
            private set {
                _canSwitchToSiteRemoteEntraIdLogin = value;
            }
        }
        
        public bool CanNotSwitchToSiteRemoteEntraIdLogin
        {
            get => !CanSwitchToSiteRemoteEntraIdLogin;
        }
        
        public bool HasSiteRemote
        {
            get {
                return _hasSiteRemote;
            }
            private set {
                _hasSiteRemote = value;
            }
        }
        
        public bool HasNotSiteRemote
        {
            get => !HasSiteRemote;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.AdministrationViewModel.StringsViewModel Strings
        {
            get => _strings;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.SiteRemoteLoginViewModel SiteRemoteLogin
        {
            get => _siteRemoteLogin;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.GarmeVanLoginViewModel GarmeVanLogin
        {
            get => _garmeVanLogin;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.LocalAdminLoginViewModel LocalAdminLogin
        {
            get => _localAdminLogin;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.EntraIdLoginViewModel EntraIdLogin
        {
            get => _entraIdLogin;
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.BaseLoginViewModel[] LoginViewModels
        {
            get {
                return _loginViewModels;
            }
            private set {
                _loginViewModels = value;
            }
        }
        
        public bool IsCapsLockActive
        {
            get {
                return _isCapsLockActive;
            }
            set {
                _isCapsLockActive = value;
                OnPropertyChanged(nameof(IsCapsLockActive));
            }
        }
        
        /// <summary>
        /// Each change re-announces AllowUserInteraction and its inverse, because both depend on
        /// this flag.
        /// </summary>
        public bool IsLoggingIn
        {
            get {
                return _isLoggingIn;
            }
            set {
                _isLoggingIn = value;
                OnPropertyChanged(nameof(IsLoggingIn));
                OnPropertyChanged(nameof(AllowUserInteraction));
                OnPropertyChanged(nameof(DoNotAllowUserInteraction));
            }
        }
        
        /// <summary>
        /// Delegates to ActiveLoginViewModel and stores the returned rights before checking them,
        /// so LogAudit can take the user name from Rights. A result with no rights counts as a
        /// wrong password and feeds the lock counter. Cancellation through the shared token ends
        /// silently, with no error text or audit entry. Any other exception is classified by
        /// HandleLoginError(Exception). IsLoggingIn is cleared in finally, so interaction returns
        /// on every path.
        /// </summary>
        public async System.Threading.Tasks.Task Login() {
            IsLoggingIn = true;
            try
            {
                try
                {
                    Rights = await ActiveLoginViewModel.Login(_cancellationTokenSource.Token);
                    if (!Rights.HasAnyRights)
                    {
                        HandleLoginError(GetString("adminLogin.wrongPwOrLogin"), true, $"The user {Rights.UserName} has been denied access - Wrong Password or invalid user.");
                    }
                    else
                    {
                        LogAudit("The user has successfully logged in.");
                    }
                }
                catch (System.OperationCanceledException)
                {
                }
                catch (System.Exception ex)
                {
                    HandleLoginError(ex);
                }
            }
            finally
            {
                IsLoggingIn = false;
            }
        }
        
        /// <summary>
        /// Setting false raises Initialized before the property notifications. It does so on every
        /// false assignment, not just the first.
        /// </summary>
        public bool IsInitializing
        {
            get {
                return _isInitializing;
            }
            set {
                _isInitializing = value;
                if (!value)
                {
                    Initialized?.Invoke();
                }
                OnPropertyChanged(nameof(IsInitializing));
                OnPropertyChanged(nameof(IsNotInitializing));
                OnPropertyChanged(nameof(AllowUserInteraction));
                OnPropertyChanged(nameof(DoNotAllowUserInteraction));
            }
        }
        
        public bool IsNotInitializing
        {
            get => !IsInitializing;
        }
        
        public bool IsNotLoggingIn
        {
            get => !IsLoggingIn;
        }
        
        /// <summary>
        /// True only when Rights is non-null and its HasAnyRights is true, so it is false after
        /// Reset.
        /// </summary>
        public bool IsLoggedIn
        {
            get => Rights?.HasAnyRights is true;
        }
        
        public bool IsNotLoggedIn
        {
            get => !IsLoggedIn;
        }
        
        public string ErrorText
        {
            get {
                return _errorText;
            }
            set {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
                OnPropertyChanged(nameof(HasLoginError));
            }
        }
        
        /// <summary>
        /// Reads the field, so both null and empty text count as no error.
        /// </summary>
        public bool HasLoginError
        {
            get => !string.IsNullOrEmpty(_errorText);
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.AdministrationRights Rights
        {
            get {
                return _rights;
            }
            private set {
                _rights = value;
                OnPropertyChanged(nameof(Rights));
                OnPropertyChanged(nameof(IsLoggedIn));
                OnPropertyChanged(nameof(IsNotLoggedIn));
            }
        }
        
        public bool DoNotAllowUserInteraction
        {
            get => !AllowUserInteraction;
        }
        
        /// <summary>
        /// Interaction is off while any of four conditions holds: a running lock, a login in
        /// progress, IsBlocked, or initialization. The setter behind each condition raises this
        /// property and its inverse.
        /// </summary>
        public bool AllowUserInteraction
        {
            get => !(IsLocked || IsLoggingIn || IsBlocked || IsInitializing);
        }
        
        /// <summary>
        /// Derived only from the countdown, so the lock ends when UpdateRemainingLockTime writes 0.
        /// </summary>
        public bool IsLocked
        {
            get => RemainingSecondsForLock > 0;
        }
        
        public bool IsNotLocked
        {
            get => !IsLocked;
        }
        
        /// <summary>
        /// Written only by UpdateRemainingLockTime, which rounds up, so the value is positive for
        /// as long as any lock time remains.
        /// </summary>
        public int RemainingSecondsForLock
        {
            get {
                return _remainingSecondsForLock;
            }
            set {
                _remainingSecondsForLock = value;
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(IsNotLocked));
                OnPropertyChanged(nameof(RemainingSecondsForLock));
                OnPropertyChanged(nameof(AllowUserInteraction));
                OnPropertyChanged(nameof(DoNotAllowUserInteraction));
            }
        }
        
        public bool IsBlocked
        {
            get {
                return _isBlocked;
            }
            set {
                _isBlocked = value;
                OnPropertyChanged(nameof(IsBlocked));
                OnPropertyChanged(nameof(AllowUserInteraction));
                OnPropertyChanged(nameof(DoNotAllowUserInteraction));
            }
        }
        
        public GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration.BaseLoginViewModel ActiveLoginViewModel
        {
            get {
                return _activeLoginViewModel;
            }
            set {
                _activeLoginViewModel = value;
                OnPropertyChanged(nameof(ActiveLoginViewModel));
            }
        }
        
        public GarmeVan.Common.Contracts.Logger.ILogger Logger
        {
            get => _auditLogger;
        }
        
        /// <summary>
        /// The message starts as the internal software error. For the GarmeVan and local admin
        /// logins, every exception is counted toward the lock and audited with a fixed text. For
        /// the other logins, the exception type picks the message, and only an HTTP 401 counts
        /// toward the lock. An exception that matches no case below keeps the default message,
        /// audits ex.Message and is not counted.
        /// </summary>
        private void HandleLoginError(System.Exception ex) {
            string errorMessage;
            errorMessage = GetString("adminLogin.Error.internalSoftwareError");
            var lockUser = false;
            string auditLogText;
            if (GarmeVanLogin.IsActive)
            {
                auditLogText = "The user has tried to login locally as GarmeVan User";
                lockUser = true;
            }
            else if (LocalAdminLogin.IsActive)
            {
                auditLogText = "The user has tried to login locally as Local Administrator User";
                lockUser = true;
            }
            else
            {
                auditLogText = $"Login the user: {ex.Message}";
                switch (ex)
                {
                    // This 401 case must stay before the next one, which matches any HTTP status
                    // and would otherwise report a 401 as a server failure.
                    case System.Net.WebException { Response: System.Net.HttpWebResponse { StatusCode: System.Net.HttpStatusCode.Unauthorized } }:
                    {
                        errorMessage = GetString("adminLogin.wrongPwOrLogin");
                        auditLogText = "The user was not able to login. WRONG CREDENTIALS.";
                        lockUser = true;
                        break;
                    }
                    case System.Net.WebException { Response: System.Net.HttpWebResponse { StatusCode: { } statusCode } }:
                    {
                        errorMessage = $"{GetString("adminLogin.Error.serverFailure")}\n{ex.Message}\nStatusCode: {statusCode}";
                        break;
                    }
                    // Handles a WebException whose response is not an HttpWebResponse with a
                    // status, showing only the exception message.
                    case System.Net.WebException:
                    {
                        errorMessage = $"{GetString("adminLogin.Error.serverFailure")}\n{ex.Message}";
                        break;
                    }
                    case System.Net.Sockets.SocketException { ErrorCode: var errorCode } socketException:
                    {
                        errorMessage = $"{GetString("adminLogin.Error.serverFailure")}\n{socketException.Message}\nErrorCode: {errorCode}";
                        break;
                    }
                }
            }
            HandleLoginError(errorMessage, lockUser, auditLogText);
        }
        /// <summary>
        /// Takes the audit user name from the first active login among GarmeVan, site remote and
        /// local admin. With none of them active, for example during an Entra ID login, it passes
        /// null and LogAudit falls back to Rights.
        /// </summary>
        private void HandleLoginError(string errorMessage, bool lockUser, string auditLogText) {
            ErrorText = errorMessage;
            if (lockUser)
            {
                LockUser();
            }
            LogAudit(auditLogText, (GarmeVanLogin.IsActive ? GarmeVanLogin.UserName : SiteRemoteLogin.IsActive ? SiteRemoteLogin.UserName : LocalAdminLogin.IsActive ? LocalAdminLogin.UserName : null));
        }
        /// <summary>
        /// Appends the current UTC ticks and, once more than maxAttempts are held, drops the
        /// oldest, so only the last three failures remain. Example: [t1, t2, t3] plus t4 becomes
        /// [t2, t3, t4]. The array is written back to the entry before CheckLock reads it.
        /// </summary>
        private void LockUser() {
            var timestamps = ((Newtonsoft.Json.Linq.JArray)(_failedLoginStorage.Value));

            var currentFailedLoginTime = System.DateTime.UtcNow;

            timestamps.Add(currentFailedLoginTime.Ticks);

            if (timestamps.Count > maxAttempts)
            {
                timestamps.RemoveAt(0);
            }

            _failedLoginStorage.Value = timestamps;

            CheckLock();
        }
        /// <summary>
        /// Decides whether a lock applies and, if one does, shows it through StartLockTimer. A lock
        /// starts at the oldest of the three stored failures, not at now, so its remaining time is
        /// shorter when the failures were spread out.
        /// </summary>
        private void CheckLock() {
            var failedLoginTimeout = System.TimeSpan.FromSeconds(30);
            var now = System.DateTime.UtcNow;
            // Reads the stored ticks as UTC, to match the DateTime.UtcNow values used when writing
            // them.
            var lastLockoutTime = new System.DateTime(((long)(_lastLockoutTimeStorage.Value)), System.DateTimeKind.Utc);
            // Within 30 seconds of the stored lock start, counting is skipped and the running lock
            // is shown again with its original start.
            if ((now - lastLockoutTime) > failedLoginTimeout)
            {
                var failedLoginStorageTimestamps = ((Newtonsoft.Json.Linq.JArray)(_failedLoginStorage.Value));
                // Fewer than three recorded failures never start a lock.
                if (failedLoginStorageTimestamps.Count < maxAttempts)
                {
                    return;
                }
                // Example: failures at 0, 10 and 20 seconds lock at 20 seconds with 10 seconds
                // remaining. Failures at 0, 10 and 45 seconds do not lock, because the oldest is
                // 45 seconds old at the third failure.
                var firstLoginFailureTime = new System.DateTime(((long)(failedLoginStorageTimestamps[0])), System.DateTimeKind.Utc);
                if ((now - firstLoginFailureTime) > failedLoginTimeout)
                {
                    return;
                }
                // Storing the start and emptying the failure list means that, after this lock
                // expires, three new failures are needed for the next one.
                lastLockoutTime = firstLoginFailureTime;
                _lastLockoutTimeStorage.Value = lastLockoutTime.Ticks;
                _failedLoginStorage.Value = new Newtonsoft.Json.Linq.JArray();
            }
            StartLockTimer(lastLockoutTime);
        }
        /// <summary>
        /// Each call is audited, including when CheckLock only re-shows a lock that is still
        /// running. The tick handler captures lastLockoutTime, and the direct call at the end shows
        /// the countdown at once instead of after the first one-second tick.
        /// </summary>
        private void StartLockTimer(System.DateTime lastLockoutTime) {
            var failedLoginTimeoutDuration = System.TimeSpan.FromSeconds(30);
            LogAudit("The login has been locked because of too many failed login attempts.");
            _resetLockTimeoutTimer?.Stop();
            _resetLockTimeoutTimer = new System.Windows.Threading.DispatcherTimer { Interval = System.TimeSpan.FromSeconds(1) };
            _resetLockTimeoutTimer.Tick += (sender, args) => UpdateRemainingLockTime(lastLockoutTime, failedLoginTimeoutDuration);
            _resetLockTimeoutTimer.Start();
            UpdateRemainingLockTime(lastLockoutTime, failedLoginTimeoutDuration);
        }
        /// <summary>
        /// Rounds up, so some time left always shows at least 1; for example, 9.2 seconds left
        /// shows 10. Once the time is up it writes 0, which clears IsLocked and re-enables
        /// interaction, and stops the timer.
        /// </summary>
        private void UpdateRemainingLockTime(System.DateTime lastLockoutTime, System.TimeSpan failedLoginTimeoutDuration) {
            var timeElapsed = (System.DateTime.UtcNow - lastLockoutTime);
            var remainingLockTime = (failedLoginTimeoutDuration - timeElapsed);

            if (remainingLockTime > System.TimeSpan.Zero)
            {
                RemainingSecondsForLock = (int)System.Math.Ceiling(remainingLockTime.TotalSeconds);
            }
            else
            {
                RemainingSecondsForLock = 0;
                _resetLockTimeoutTimer.Stop();
            }
        }
        /// <summary>
        /// Strips one trailing period; the short message adds one back, so a text ending in a
        /// period does not get two. The user name defaults to Rights.UserName, and the name and
        /// offline flag are attached as extra data only when a name is known. The longer message,
        /// which names a checked service chosen by IsOfflineUser, is used only when a name is known
        /// and IsLoggedIn is true. Example: "The user has successfully logged in." with no name
        /// logs "Administration login: The user has successfully logged in."
        /// </summary>
        public void LogAudit(string text, string userName = null) {
            if (text.EndsWith("."))
            {
                text = text.Substring(0, (text.Length - 1));
            }
            userName ??= Rights?.UserName;
            var isOfflineUser = Rights?.IsOfflineUser is true;
            var additionalInformation = ((System.Collections.Generic.Dictionary<string, string>)(null));
            if (userName is not null)
            {
                additionalInformation = new System.Collections.Generic.Dictionary<string, string>{{"GARMEVAN-USERNAME", userName}, {"GARMEVAN-IS-OFFLINE-USER", isOfflineUser.ToString()}};
            }
            const string WindowsLoginEvent = "WindowsLogin";
            const string AuditPrefix = "Administration login: ";
            string auditMessage;
            if(string.IsNullOrEmpty(userName) || !IsLoggedIn)
            {
                auditMessage = $"{AuditPrefix}{text}.";
            }else{
                auditMessage = $"{AuditPrefix}{text} The credentials have been checked against the {(isOfflineUser ? "SDM" : "eLicensing")} service with success for the user \"{userName}\".";
            }
            _auditLogger.Info(auditMessage, WindowsLoginEvent, GarmeVan.Common.Contracts.Logger.LogType.WindowsLogin, additionalInformation);
        }
        /// <summary>
        /// Resets the site remote and GarmeVan logins and clears the error text and Rights, which
        /// makes IsLoggedIn false. The local admin and Entra ID login view models are not reset
        /// here.
        /// </summary>
        public void Reset() {
            SiteRemoteLogin.Reset();
            GarmeVanLogin.Reset();
            ErrorText = null;
            Rights = null;
        }
        /// <summary>
        /// Cancels everything awaiting the shared token, then disposes the source. The source is
        /// readonly and never recreated, so this ends cancellable work for the rest of this
        /// instance's life.
        /// </summary>
        internal void CancelPendingOperations() {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
        /// <summary>
        /// Like InvokeInitializedCallback, this does nothing when no callback has been set.
        /// </summary>
        internal void InvokeLockoutCallback(long value) {
            GetLockoutCallback()?.Invoke(value);
        }
        internal void InvokeInitializedCallback() {
            GetInitializedCallback()?.Invoke();
        }
        public delegate void AdministrationViewModelInitializedEventHandler();
        
        /// <summary>
        /// Exposes the dialog's fixed labels, each property translating one constant key through
        /// Translate with default arguments. It is a separate view-model instance, built from the
        /// same environment, localization and string options as the outer class.
        /// </summary>
        public class StringsViewModel : GarmeVan.Modules.UI.Dialogs.Base.GarmeVanWindowViewModelBase
        {
            public StringsViewModel(GarmeVan.Modules.Contracts.Environment.IEnvironment environment, GarmeVan.Modules.Contracts.Localization.ILocalization localization,
                GarmeVan.Modules.Contracts.Localization.GetStringOptions stringOptions)
                : base(environment, localization, stringOptions)
            {
            }

            public string Title
            {
                get => Translate("windowtitle", default);
            }
            
            public string RemainingLockTime
            {
                get => Translate("adminLogin.remainingLockTime", default);
            }
            
            public string VirtualKeyboard
            {
                get => Translate("adminLogin.virtualKeyboardTitle", default);
            }
            
            public string CapsLockWarningHeadline
            {
                get => Translate("adminLogin.blockedForAdmins", default);
            }
            
            public string CapsLockWarningDetail
            {
                get => Translate("adminLogin.unblockCapsLock", default);
            }
            
            public string CategoryAdministration
            {
                get => Translate("administration.cat.admin", default);
            }
            
            public string CategoryWindows
            {
                get => Translate("administration.cat.windows", default);
            }
            
            public string CategoryLogFiles
            {
                get => Translate("administration.cat.logfiles", default);
            }
            
            public string CategoryPrograms
            {
                get => Translate("administration.cat.programs", default);
            }
            
            public string CategoryDeactivated
            {
                get => Translate("administration.cat.deactivated", default);
            }
            
            public string Close
            {
                get => Translate("@close", default);
            }
            
            public string CloseSimple
            {
                get => Translate("@closeSimple", default);
            }
            
            public string LogOff
            {
                get => Translate("administration.logOff", default);
            }
            
            public string ResetAndLogOffUser
            {
                get => Translate("administration.resetAndLogOffUser", default);
            }
            
            public string Shutdown
            {
                get => Translate("administration.shutdown", default);
            }
            
            public string ShowDebugWindow
            {
                get => Translate("administration.showDebugWindow", default);
            }
            
            public string ShowCurrentLogfiles
            {
                get => Translate("administration.showCurrentLogfiles", default);
            }
            
            public string ShowWindowsLog
            {
                get => Translate("administration.showWindowsLog", default);
            }
            
            public string Reboot
            {
                get => Translate("administration.reboot", default);
            }
            
            public string RunCmdPrompt
            {
                get => Translate("administration.cmdPrompt", default);
            }
            
            public string RunTaskManager
            {
                get => Translate("administration.taskManager", default);
            }
            
            public string RunSystemConfigurator
            {
                get => Translate("administration.systemKonfigurator", default);
            }
            
            public string OfflineUsersAvailable
            {
                get => Translate("administration.offlineUsers", default);
            }
        }
    }
}

#pragma warning restore 1591
#pragma warning restore 108
#pragma warning restore 169

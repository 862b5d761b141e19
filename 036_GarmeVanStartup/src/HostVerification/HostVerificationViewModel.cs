/*
 * Checks a server host for the startup screen and exposes the outcome as bindable state.
 * UpdateAsync passes the input to a debounced request, and the request's Started and Completed
 * events drive the view state. Started resets the state to loading. Completed stores either the
 * result's invalid-host reason and IsEntraId flag, or a communication failure. Both handlers raise
 * a change notification for every property, so the derived properties such as IsValidHost,
 * UserPasswordInputEnabled and ErrorMessage are recomputed from the stored flags and the reason.
 */
using System;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.SiteRemote;
using GarmeVan.WPF.ViewModels;
using LanguageCode = GarmeVan.Modules.Contracts.Localization.LanguageCode;

namespace GarmeVan.Startup.HostVerification;

public sealed class HostVerificationViewModel : ViewModelBase
{
    private static readonly TimeSpan DEFAULT_DEBOUNCE_DELAY = TimeSpan.FromMilliseconds(300);
    private readonly ILocalization _localization;

    private readonly object _lock = new();

    private readonly DebounceAsyncRequest<RemoteServerDomainChecker.HostInformationResult,
        HostVerificationViewModelUpdateInput> _hostInformationRequest;

    private bool _isLoading;
    private bool _isFailedToLoad;

    /// <summary>
    /// Starting at Unknown rather than None means that, before any request, IsValidHost is false
    /// and ErrorMessage is null.
    /// </summary>
    private RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons _invalidHostReason
        = RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.Unknown;

    private bool _isEntraId;

    internal HostVerificationViewModel(ILocalization localization)
    {
        _localization = localization;
        // The same cancellation token reaches every network call, so a cancelled request stops
        // whichever lookup is running.
        _hostInformationRequest = new(
            onRequest: async (input, ct) =>
            {
                // Resolve Host:Port from UUID
                if (input.RegistrationData?.IsRegistered == true)
                {
                    // For a registered machine the server first answers with the machine's real
                    // host and port, and the second call checks that endpoint instead of the one
                    // typed in.
                    RemoteServerDomainChecker.GetMachineHostInfoResult result = await RemoteServerDomainChecker.GetMachineHostInfoAsync(
                        input.ServerHost,
                        input.Port,
                        input.IgnoreCertificateErrors,
                        input.RegistrationData,
                        ct);

                    return await RemoteServerDomainChecker.RequestHostInformation(
                        result.Host, result.Port, input.IgnoreCertificateErrors, ct);
                }

                // Old Remote Server System
                return await RemoteServerDomainChecker.RequestHostInformation(
                    input.ServerHost, input.Port, input.IgnoreCertificateErrors, ct);
            },
            debounceTime: DEFAULT_DEBOUNCE_DELAY);

        _hostInformationRequest.Started += OnRequestStarted;
        _hostInformationRequest.Completed += OnRequestCompleted;
    }

    private void OnRequestStarted(HostVerificationViewModelUpdateInput parameter)
    {
        // Started and Completed both change several fields and then notify, so the shared lock
        // keeps one handler's writes from mixing with the other's.
        lock (_lock)
        {
            IsLoading = true;
            IsFailedToLoad = false;
            // Clearing the reason to None hides any stale error while loading, and IsValidHost
            // still stays false because IsLoading is true.
            _invalidHostReason = RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.None;
            IsEntraId = false;
            OnAllPropertiesChanged();
        }
    }

    private void OnRequestCompleted(
        HostVerificationViewModelUpdateInput parameter,
        RemoteServerDomainChecker.HostInformationResult result, Exception? exception)
    {
        lock (_lock)
        {
            IsLoading = false;
            // When an exception is present the result is never read, so IsEntraId keeps the false
            // value set at start.
            IsFailedToLoad = exception is not null;
            if (!IsFailedToLoad)
            {
                _invalidHostReason = result.InvalidHostReason;
                IsEntraId = result.IsEntraId;
            }
            else
            {
                // Shown to the user as the communication-failure message through ErrorMessage.
                _invalidHostReason = RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.CommunicationFailure;
            }

            OnAllPropertiesChanged();
        }
    }

    public void UpdateAsync(HostVerificationViewModelUpdateInput input)
    {
        // The returned task is discarded, and the outcome reaches bindings only through the
        // Started and Completed handlers.
        _ = _hostInformationRequest!.RequestAsync(input);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => _isLoading = value;
    }

    public bool IsFailedToLoad
    {
        get => _isFailedToLoad;
        private set => _isFailedToLoad = value;
    }

    public bool IsEntraId
    {
        get => _isEntraId;
        private set => _isEntraId = value;
    }

    /// <summary>
    /// For example, a completed request with reason None gives true, while UnsupportedVersion or a
    /// thrown exception gives false.
    /// </summary>
    public bool IsValidHost => !IsLoading && !IsFailedToLoad &&
                               _invalidHostReason == RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.None;

    public bool IsNotEntraId => !IsEntraId;

    /// <summary>
    /// Username and password entry is offered only for a verified host whose result did not set
    /// IsEntraId.
    /// </summary>
    public bool UserPasswordInputEnabled => IsValidHost && !IsEntraId;

    public bool HasErrorMessage => ErrorMessage is not null;

    public string? ErrorMessage
    {
        // None, Unknown and any unlisted reason give null, which also makes HasErrorMessage false.
        get => _invalidHostReason switch
        {
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.UnsupportedVersion
                => GetLocalizedMessage("SK_INVALID_HOST_UNSUPPORTED_VERSION"),
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.CommunicationFailure
                => GetLocalizedMessage("SK_INVALID_HOST_COMMUNICATION_FAILURE"),
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.NotSupportPasswordLogin
                => GetLocalizedMessage("SK_INVALID_HOST_ENTRA_ID_MISSING"),
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.AzureADCredentialsProviderFailed
                => GetLocalizedMessage("SK_INVALID_HOST_ENTRA_ID_AUTH_START_FAILED"),
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.None => null,
            RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons.Unknown or _ => null
        };
    }

    private string GetLocalizedMessage(string stringKey)
    {
        // Messages are always looked up in English, and a missing key is not logged.
        return _localization.GetString(stringKey,
            new() { LanguageCode = LanguageCode.English, LogWhenNotFound = false });
    }

    public sealed class HostVerificationViewModelUpdateInput : IEquatable<HostVerificationViewModelUpdateInput>
    {
        private readonly string _serverHost;

        private readonly int _port;

        private readonly bool _ignoreCertificateErrors;

        private readonly RegistrationData? _registrationData;

        public HostVerificationViewModelUpdateInput(
            string serverHost,
            int port,
            bool ignoreCertificateErrors,
            RegistrationData? registrationData = null)
        {
            _serverHost = serverHost;
            _port = port;
            _ignoreCertificateErrors = ignoreCertificateErrors;
            _registrationData = registrationData;
        }

        public string ServerHost => _serverHost;

        public int Port => _port;

        public bool IgnoreCertificateErrors => _ignoreCertificateErrors;

        public RegistrationData? RegistrationData => _registrationData;

        /// <summary>
        /// Two inputs count as equal only when host, port, certificate flag and registration data
        /// all match by ==.
        /// </summary>
        public bool Equals(HostVerificationViewModelUpdateInput? other)
        {
            if (other is null) return false;
            return ServerHost == other.ServerHost && Port == other.Port &&
                   IgnoreCertificateErrors == other.IgnoreCertificateErrors &&
                   RegistrationData == other!.RegistrationData;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as HostVerificationViewModelUpdateInput);
        }

        public override int GetHashCode()
        {
            // The hash leaves out RegistrationData, which stays consistent because inputs that are
            // equal already share the other three values.
            return (ServerHost, Port, IgnoreCertificateErrors).GetHashCode();
        }
    }
}

/*
 * Drives the page that registers this machine as a remote client of a server through ISiteRemote,
 * or unregisters it, and exposes bindable form fields, localized labels and commands. Editing
 * ServerHost queues a debounced HTTPS fetch of the server's country list, which fills the
 * Countries and States pickers. Changing ServerHost, Port or ValidateServerCertificate asks
 * HostVerificationViewModel to check the host again, and its property changes re-evaluate both
 * commands' can-execute state. Registering and unregistering fetch an Entra ID token when the
 * verified host uses Entra ID, and otherwise send the typed user name and password; failures
 * become localized message boxes. UpdateRegistrationData is the only place that replaces the
 * stored registration record and resets the form to match it. It runs at construction, in OnShow,
 * after a successful registration and after each unregister call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.EntraId;
using GarmeVan.Startup.HostVerification;
using GarmeVan.Startup.Ui.ViewModels.Dialogs;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;
using RegistrationData = GarmeVan.SiteRemote.RegistrationData;
using RegistrationInput = GarmeVan.SiteRemote.RegistrationInput;
using UnregistrationInput = GarmeVan.SiteRemote.UnregistrationInput;
using RegistrationInputType = GarmeVan.SiteRemote.RegistrationInputType;
using RegisterResult = GarmeVan.SiteRemote.RegisterResult;
using UnregisterResult = GarmeVan.SiteRemote.UnregisterResult;
using MessageBoxResult = GarmeVan.Startup.Ui.ViewModels.Dialogs.MessageBoxResult;

namespace GarmeVan.Startup.Ui.ViewModels.Pages
{
    /// <summary>
    /// A page view model for one registration screen. The form fields, the fetched country list and
    /// the registration record live here, and the commands and the host verification read and write
    /// them.
    /// </summary>
    public sealed class RemoteClientRegistrationViewModel : ApplicationPageViewModel
    {
        /// <summary>
        /// Interval handed to the Debouncer that wraps the countries fetch, so a burst of
        /// keystrokes in ServerHost is meant to end in a single request.
        /// </summary>
        private static readonly TimeSpan _updateHostVerificationInterval = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Guards _isPerformingHostVerification, because the debounced action and the flag reset in
        /// its finally block may run on other threads than the UI.
        /// </summary>
        private readonly object _updateHostVerificationLock = new object();
        private SimpleCommand _backCommand;
        private SimpleCommand _exitCommand;
        private SimpleCommand _registerCommand;
        private SimpleCommand _unregisterCommand;
        private readonly ISiteRemote _siteRemote;
        /// <summary>
        /// Wraps the countries fetch. The ServerHost setter invokes it, and so does the action
        /// itself when a fetch is already running.
        /// </summary>
        private readonly Debouncer _debounceHostVerification;
        /// <summary>
        /// True while a countries fetch is in flight. It is read and written only under
        /// _updateHostVerificationLock.
        /// </summary>
        private bool _isPerformingHostVerification;
        /// <summary>
        /// The current registration record from ISiteRemote. A non-null value is what makes
        /// IsRegistered true.
        /// </summary>
        private RegistrationData _registrationData;
        /// <summary>
        /// Countries parsed from the server's JSON. The value is null until a fetch succeeds, and
        /// Countries and States treat null and empty alike.
        /// </summary>
        private Country[] _countries;
        private string _country;
        private string _street;
        private string _machineName;
        private string _houseNumber;
        private string _city;
        private string _userName;
        private string _password;
        private string _zipCode;
        private string _serverHost;
        private int _port;
        private string _teamName;
        private string _state;
        private string _phone;
        private string _notes;
        /// <summary>
        /// Starts as true so that a fresh page validates the server certificate by default.
        /// UpdateRegistrationData sets it to true again whenever the client is not registered.
        /// </summary>
        private bool _validateServerCertificate = true;
        private readonly HostVerificationViewModel _hostVerification;
        private RegistrationError _lastError;

        /// <summary>
        /// Every dependency is optional. A null siteRemote leaves the page unregistered, because
        /// RegistrationData is read through ?. here and in OnShow.
        /// </summary>
        public RemoteClientRegistrationViewModel(
            ApplicationViewModel applicationViewModel = null,
            ISiteRemote siteRemote = null,
            IEnvironment environment = null,
            ILocalization localization = null,
            ILogger logger = null,
            GetStringOptions stringOptions = null) : base(applicationViewModel, environment, localization, logger,
            stringOptions)
        {
            _siteRemote = siteRemote;
            _hostVerification = new HostVerificationViewModel(localization);
            // Any change in the verification state, such as loading, failed, valid host or Entra
            // ID, can change whether Register or Unregister may run, so both commands are
            // re-queried.
            HostVerification.PropertyChanged += HostVerificationOnPropertyChanged;

            // The debounced action fetches the country list from the host the user is typing. A
            // fetch that is already running is never overlapped: the request is re-queued instead.
            _debounceHostVerification = new Debouncer(() =>
            {
                lock (_updateHostVerificationLock)
                {
                    // Instead of running a second request concurrently, a call that arrives
                    // mid-fetch invokes the debouncer again, so the fetch is retried after the
                    // current one ends.
                    if (_isPerformingHostVerification)
                    {
                        _debounceHostVerification.Invoke();
                        return;
                    }

                    _isPerformingHostVerification = true;
                }

                try
                {
                    var addressSuffix = Port == 0 || Port == 443 ? string.Empty : $":{Port}";
                    var req =
                        (HttpWebRequest)WebRequest.Create("https://" + ServerHost + addressSuffix +
                                                          "/api/SiteRemote/Countries?format=json");

                    // Each fetch is a single request, so the connection is not kept open between
                    // debounced calls.
                    req.KeepAlive = false;

                    using (var webResponse = req.GetResponse())
                    using (var stream = webResponse.GetResponseStream())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        var jsonString = reader.ReadToEnd();
                        // The response must be a JSON array that maps onto Country[]. A parse
                        // failure falls into the catch below and leaves the previous list in
                        // place.
                        _countries = JArray.Parse(jsonString).ToObject<Country[]>();
                    }

                    // Both the country and the state pickers depend on _countries, so all four
                    // derived properties are raised after a successful fetch.
                    OnPropertyChanged(nameof(Countries));
                    OnPropertyChanged(nameof(HasCountries));
                    OnPropertyChanged(nameof(States));
                    OnPropertyChanged(nameof(HasStates));
                }
                catch
                {
                    // Server not available or no route...
                }
                finally
                {
                    // Runs on success and on failure, so a failed request never leaves the flag
                    // set and block later fetches forever.
                    lock (_updateHostVerificationLock)
                    {
                        _isPerformingHostVerification = false;
                    }
                }
            }, _updateHostVerificationInterval);

            // At this point _registrationData is still null, so the comparison below tests the
            // incoming record's IsRegistered against null.
            var siteRemoteRegistrationData = siteRemote?.RegistrationData;

            if (siteRemoteRegistrationData?.IsRegistered != _registrationData?.IsRegistered)
            {
                UpdateRegistrationData(siteRemoteRegistrationData);
            }

            // The subscription comes last, so the UpdateRegistrationData call above does not start
            // HostVerification.UpdateAsync. Only the debounced countries fetch gets queued, by the
            // ServerHost setter.
            PropertyChanged += RemoteClientRegistrationViewModelPropertyChanged;
        }

        /// <summary>
        /// Register may run only once the machine name, the host and a positive port are set and
        /// host verification has finished with a valid host. Credentials are required after that
        /// only for hosts that do not use Entra ID.
        /// </summary>
        private bool OnRegisterCommandCanExecute(object arg)
        {
            if (string.IsNullOrEmpty(MachineName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ServerHost))
            {
                return false;
            }

            if (Port <= 0)
            {
                return false;
            }

            // While verification is loading or has failed, the Entra ID decision below cannot be
            // trusted, so these checks come first.
            if (HostVerification.IsLoading)
            {
                return false;
            }

            if (HostVerification.IsFailedToLoad)
            {
                return false;
            }

            if (!HostVerification.IsValidHost)
            {
                return false;
            }

            // Only ask for user name and password if the server is not part of Entra ID
            if (HostVerification.IsEntraId)
            {
                return true;
            }

            // A user name made only of whitespace is rejected here, while for the password below
            // only null or empty counts as missing.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                return false;
            }

            return !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Returns null when the host does not use Entra ID, so callers fall back to UserName and
        /// Password. Otherwise it returns whatever EntraIdTokenRequestor.RequestUserAsync gives
        /// back, and that result can be a cancelled selection.
        /// </summary>
        private async Task<EntraIdTokenRequestor.Result> RequestEntraIdToken(bool wantsToUnregister)
        {
            // Both halves require IsEntraId to be false, so the method returns null exactly when
            // the host is not an Entra ID host, whatever wantsToUnregister is.
            if ((wantsToUnregister && HostVerification.IsEntraId == false) || (wantsToUnregister == false && HostVerification.IsEntraId == false))
            {
                return null;
            }

            // The third argument is the inverse of ValidateServerCertificate. Only unregistering
            // passes the current registration record, and it also looks up the team name below.
            var settings = new EntraIdTokenRequestor.Settings(ServerHost, Port, !ValidateServerCertificate,
                GetString,
                registrationData: wantsToUnregister ? _registrationData : null);

            if (wantsToUnregister)
            {
                settings.TeamName = await _siteRemote.GetTeamNameAsync();
            }

            settings.Logger = Logger;

            return await EntraIdTokenRequestor.RequestUserAsync(settings);
        }

        private async Task OnRegisterCommandExecuted(object obj)
        {
            await OnRegisterCommandCreate(replaceIfExists: false);
        }

        /// <summary>
        /// Registers the client. If the server answers that the machine already exists and needs
        /// replacing, it asks the user and calls itself once more with replaceIfExists set, reusing
        /// the Entra ID selection so the user is not asked to sign in again.
        /// </summary>
        private async Task OnRegisterCommandCreate(bool replaceIfExists,
            EntraIdTokenRequestor.Result existingEntraIdUserSelection = null)
        {
            EntraIdTokenRequestor.Result entraIdUser = null;

            try
            {
                RegisterResult result;
                using (Application.Spin())
                {
                    // A reused selection skips the interactive token request. A null result means
                    // credentials come from the form.
                    entraIdUser = existingEntraIdUserSelection ?? await RequestEntraIdToken(wantsToUnregister: false);
                    // A cancelled Entra ID dialog ends the attempt silently, with no error box and
                    // no registration call.
                    if (entraIdUser?.IsCancelled == true)
                    {
                        return;
                    }

                    // The same flag picks user name, secret and input type together: for example
                    // an Entra ID result sends the token as a Jwt input, and no result sends
                    // Password as a Normal input.
                    var isEntraId = entraIdUser != null;
                    result = await _siteRemote.RegisterAsync(new RegistrationInput(ServerHost, MachineName,
                        isEntraId ? entraIdUser.User.UserName : UserName,
                        isEntraId ? entraIdUser.Token : Password,
                        isEntraId ? RegistrationInputType.Jwt : RegistrationInputType.Normal)
                    {
                        Port = Port,
                        ValidateServerCertificate = ValidateServerCertificate,
                        Country = Country,
                        State = State,
                        City = City,
                        PostalCode = ZipCode,
                        StreetAddress = Street,
                        HouseNumber = HouseNumber,
                        Notes = Notes,
                        MobileNumber = Phone
                    }, replaceIfExists);
                }

                // Unsuccessful results are handled without an exception. Only the
                // machine-replacement case is offered a retry; every other error code is logged
                // and shown.
                if (result.Success == false)
                {
                    var errorType = ToErrorType(result.Error);
                    // The !replaceIfExists check means the prompt appears at most once per chain.
                    // A second answer of the same kind falls to the error box instead.
                    if (errorType == RemoteErrorType.ExistsAlreadyAndRequiresMachineReplacement &&
                        !replaceIfExists)
                    {
                        var replaceExistingMachine = await AskUserOverrideDevice();
                        if (replaceExistingMachine)
                        {
                            // Declining the prompt just returns, and the page stays as it is.
                            await OnRegisterCommandCreate(replaceIfExists: true,
                                existingEntraIdUserSelection: entraIdUser);
                        }
                    }
                    else
                    {
                        Logger.Error($"Failed to register the client. Error: {result.Error.Message}");
                        await DisplayError(errorType);
                    }

                    return;
                }
            }
            catch (TimeoutException)
            {
                // A timeout restarts the whole registration without replacement and without the
                // earlier Entra ID selection, and there is no limit on the number of retries.
                await OnRegisterCommandCreate(replaceIfExists: false);
                return;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is presented to the user as a not-authorized error rather than as a
                // generic failure.
                Logger.Error($"Failed to register the client. {ex}");
                await DisplayError(RemoteErrorType.NotAuthorized);
                return;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to register the client. {ex}");
                await DisplayError(RemoteErrorType.Unknown, ex);
                return;
            }

            // This point is reached only after a successful registration. Reading the new record
            // is retried once per second for as long as it times out.
            for (; ; )
            {
                try
                {
                    UpdateRegistrationData(_siteRemote.RegistrationData);
                    break;
                }
                catch (TimeoutException)
                {
                    // ISiteRemote.RegistrationData is read again on the next pass; the wait keeps
                    // the retries from spinning.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed get the registration data of the client. {ex}");
                    await DisplayError(RemoteErrorType.Unknown, ex);
                    // Any other failure is shown but still leaves the loop. The registration
                    // itself has already succeeded, so the flow goes on to the log line and the
                    // page change.
                    break;
                }
            }

            Logger.Info("The client device is registered.");

            // After registering, the user is moved on to the main page, not left on this form.
            await Application.ChangePageViewModel<MainViewModel>();
        }

        /// <summary>
        /// Shows a Yes/No box with No as the default button, relabels the buttons "Ok" and
        /// "Cancel", and reports true only for Yes.
        /// </summary>
        private async Task<bool> AskUserOverrideDevice()
        {
            var mbvm = new MessageBoxViewModel(GetString("RemoteClientAlreadyExists"),
                MessageBoxButtons.Yes | MessageBoxButtons.No, MessageBoxButtons.No, environment, localization, Logger,
                stringOptions);
            mbvm.YesButtonString = GetString("Ok");
            mbvm.NoButtonString = GetString("Cancel");
            var result = await Application.DisplayDialog(mbvm);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Closes the whole WPF application, not just this page.
        /// </summary>
        public SimpleCommand ExitCommand => _exitCommand ??= new SimpleCommand(delegate { System.Windows.Application.Current.Shutdown(); });

        public SimpleCommand BackCommand => _backCommand ??= new SimpleCommand(OnBackCommandExecuted);

        /// <summary>
        /// The command and its delegates are created on first access and then reused, so property
        /// setters can call FireChanged on it.
        /// </summary>
        public SimpleCommand RegisterCommand =>
            _registerCommand ??= new SimpleCommand(OnRegisterCommandExecuted, OnRegisterCommandCanExecute);

        /// <summary>
        /// Unregister applies the same verification checks as Register but never looks at the
        /// machine name, host or port. Credentials are needed only for hosts that do not use Entra
        /// ID.
        /// </summary>
        public SimpleCommand UnregisterCommand =>
            _unregisterCommand ??= new SimpleCommand(OnUnregisterCommandExecuted, _ =>
            {
                if (HostVerification.IsLoading)
                {
                    return false;
                }

                if (HostVerification.IsFailedToLoad)
                {
                    return false;
                }

                if (!HostVerification.IsValidHost)
                {
                    return false;
                }


                // Only ask for user name and password if the server does not use Microsoft Entra ID.
                if (HostVerification.IsEntraId)
                {
                    return true;
                }

                // Unlike Register, an empty password is checked before the user name, and a user
                // name made only of whitespace is accepted here.
                if (string.IsNullOrEmpty(Password))
                {
                    return false;
                }

                return !string.IsNullOrEmpty(UserName);
            });

        /// <summary>
        /// Driven only by whether a registration record is present, not by any flag inside the
        /// record.
        /// </summary>
        public bool IsRegistered => _registrationData != null;

        public bool IsNotRegistered => !IsRegistered;

        /// <summary>
        /// The localized resource holds several host names separated by newline characters; for
        /// example "a\nb" gives two entries.
        /// </summary>
        public string[] DefaultServerNames => GetString("GarmeVanServerDefaultNames").Split('\n');

        /// <summary>
        /// int.Parse throws if the localized value is not an integer, so the resource must hold a
        /// plain number such as "443".
        /// </summary>
        public int DefaultPort => int.Parse(GetString("GarmeVanServerDefaultPort"));

        public HostVerificationViewModel HostVerification => _hostVerification;

        /// <summary>
        /// A user change is pushed to ISiteRemote while the client is registered. Internal resets
        /// go through UpdateValidateServerCertificate, which skips that push.
        /// </summary>
        public bool ValidateServerCertificate
        {
            get => _validateServerCertificate;
            set
            {
                UpdateValidateServerCertificate(value);
                if (IsRegistered)
                {
                    _siteRemote.SetValidateServerCertificate(_validateServerCertificate); // Update the SiteRemote registration data when the user selects another value.
                }
            }
        }

        /// <summary>
        /// Sets the field and raises change notification without touching ISiteRemote. The
        /// notification still starts a host verification refresh through the PropertyChanged
        /// handler.
        /// </summary>
        private void UpdateValidateServerCertificate(bool value)
        {
            _validateServerCertificate = value;
            OnPropertyChanged(nameof(ValidateServerCertificate));
        }

        /// <summary>
        /// Password and UserName feed both commands' can-execute checks, so each change re-queries
        /// both commands.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                RegisterCommand.FireChanged();
                UnregisterCommand.FireChanged();
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
                RegisterCommand.FireChanged();
                UnregisterCommand.FireChanged();
            }
        }

        public RegistrationError LastError
        {
            get => _lastError;
            set { _lastError = value; }
        }

        /// <summary>
        /// Only Register depends on the machine name, so only that command is re-queried.
        /// </summary>
        public string MachineName
        {
            get => _machineName;
            set
            {
                _machineName = value;
                OnPropertyChanged(nameof(MachineName));
                RegisterCommand.FireChanged();
            }
        }

        /// <summary>
        /// The placeholder text shows only while the host box is empty.
        /// </summary>
        public Visibility ServerHostPlaceHolderVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(ServerHost))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Besides notifying, a host change re-queries Register, queues the debounced countries
        /// fetch and, through the PropertyChanged handler, restarts host verification.
        /// </summary>
        public string ServerHost
        {
            get => _serverHost;
            set
            {
                _serverHost = value;
                OnPropertyChanged(nameof(ServerHost));
                OnPropertyChanged(nameof(ServerHostPlaceHolderVisibility));
                RegisterCommand.FireChanged();
                // Each keystroke invokes the debouncer, and the HTTPS request is sent from the
                // debounced action, not from this setter.
                _debounceHostVerification.Invoke();
            }
        }

        /// <summary>
        /// Port changes also restart host verification through the PropertyChanged handler. They do
        /// not queue a new countries fetch, though the next fetch builds its URL from the current
        /// Port.
        /// </summary>
        public int Port
        {
            get => _port;
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
                RegisterCommand.FireChanged();
            }
        }

        public string Street
        {
            get => _street;
            set
            {
                _street = value;
                OnPropertyChanged(nameof(Street));
            }
        }

        public string HouseNumber
        {
            get => _houseNumber;
            set
            {
                _houseNumber = value;
                OnPropertyChanged(nameof(HouseNumber));
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                OnPropertyChanged(nameof(City));
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                OnPropertyChanged(nameof(ZipCode));
            }
        }

        public string TeamName
        {
            get => _teamName;
            set
            {
                _teamName = value;
                OnPropertyChanged(nameof(TeamName));
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                OnPropertyChanged(nameof(Phone));
            }
        }

        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                OnPropertyChanged(nameof(Notes));
            }
        }

        /// <summary>
        /// Returns no entries when no countries are loaded, so HasCountries can hide the picker.
        /// Otherwise a blank first entry is added.
        /// </summary>
        public string[] Countries
        {
            get
            {
                if (_countries == null || _countries.Length == 0)
                {
                    return Array.Empty<string>();
                }

                // The blank entry lets the user leave the country unselected; for example two
                // loaded countries give three items.
                return (new[] { string.Empty }).Concat(_countries.Select(c => c.Name)).ToArray();
            }
        }

        /// <summary>
        /// States of the country whose Name equals Country, with a blank first entry. Returns no
        /// entries when nothing is loaded, when no country matches, or when the match has no
        /// states.
        /// </summary>
        public string[] States
        {
            get
            {
                if (_countries == null || _countries.Length == 0)
                {
                    return Array.Empty<string>();
                }

                // ValidateCountry compares by exact name, so the first country named like the
                // current selection is used.
                var selectedCountry = _countries.FirstOrDefault(ValidateCountry);

                if (selectedCountry?.States == null || selectedCountry.States.Length == 0)
                {
                    return Array.Empty<string>();
                }

                return (new[] { string.Empty }).Concat(selectedCountry.States.Select(s => s.Name)).ToArray();
            }
        }

        public bool HasStates => States.Length != 0;

        public bool HasCountries => Countries.Length != 0;

        /// <summary>
        /// The available states depend on the selected country, so States and HasStates are raised
        /// with it. The State value itself is not cleared here.
        /// </summary>
        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                OnPropertyChanged(nameof(Country));
                OnPropertyChanged(nameof(States));
                OnPropertyChanged(nameof(HasStates));
            }
        }

        /// <summary>
        /// The string properties below each return the localized text for a fixed resource key
        /// through the private GetString overload.
        /// </summary>
        public string BackString => GetString("PageBack");

        public string RegisterString => GetString("Register");

        public string UnregisterString => GetString("Unregister");

        public string ExitString => GetString("Exit");

        public string RegisteredTitleString => GetString("RemoteClientCurrentlyRegisteredTitle");

        public string NotRegisteredTitleString => GetString("RemoteClientCurrentlyNotRegisteredTitle");

        public string ValidateServerCertificateString => GetString("RemoteClientValidateServerCertificate");

        public string ValidateServerCertificateHelpString => GetString("RemoteClientValidateServerCertificateHelp");

        public string RegistrationInformationString => GetString("RemoteClientRegistrationInformation");

        public string AdditionalInformationString => GetString("RemoteClientRegistrationAdditionalInformation");

        public string ServerHostLabelString => GetString("RemoteClientRegistrationServerHostLabel");
        public string ServerHostLabelPlaceholderString => GetString("RemoteClientRegistrationServerHostPlaceholder");

        public string ServerPortLabelString => GetString("RemoteClientRegistrationServerPortLabel");

        public string TeamNameLabelString => GetString("RemoteClientRegistrationTeamNameLabel");

        public string MachineNameLabelString => GetString("RemoteClientRegistrationMachineNameLabel");

        public string UserNameLabelString => GetString("RemoteClientRegistrationUserNameLabel");

        public string PasswordLabelString => GetString("RemoteClientRegistrationPasswordLabel");

        public string StreetLabelString => GetString("RemoteClientRegistrationStreetPhoneLabel");

        public string HouseNumberLabelString => GetString("RemoteClientRegistrationHouseNumberPhoneLabel");

        public string CityLabel => GetString("RemoteClientRegistrationCityLabel");

        public string CountryLabel => GetString("RemoteClientRegistrationCountryLabel");

        public string ZipCodeLabel => GetString("RemoteClientRegistrationZipCodeLabel");

        public string StateLabel => GetString("RemoteClientRegistrationStateLabel");

        public string PhoneLabel => GetString("RemoteClientRegistrationPhoneLabel");

        public string NotesLabel => GetString("RemoteClientRegistrationNotesLabel");

        public string UnregisterDescriptionString => GetString("RemoteClientTeamApproveUnregister");

        public string UnregisterLabelString => GetString("DeleteLabel");

        /// <summary>
        /// A shortcut to the base GetString overload with null as the second argument, for keys
        /// that need no extra input.
        /// </summary>
        private string GetString(string key)
        {
            return GetString(key, null);
        }

        /// <summary>
        /// Unregisters the client, using an Entra ID token when the host needs one and the form
        /// credentials otherwise. The stored record is refreshed right after the call, whether or
        /// not it succeeded.
        /// </summary>
        private async Task OnUnregisterCommandExecuted(object arg)
        {
            EntraIdTokenRequestor.Result entraIdUser = null;

            try
            {
                UnregisterResult result;
                using (Application.Spin())
                {
                    // Passing wantsToUnregister makes the token request carry the current
                    // registration record and the team name from ISiteRemote.
                    entraIdUser = await RequestEntraIdToken(wantsToUnregister: true);
                    if (entraIdUser?.IsCancelled == true)
                    {
                        return;
                    }

                    var isEntraId = entraIdUser != null;
                    result = await _siteRemote.UnregisterAsync(new UnregistrationInput(
                        isEntraId ? entraIdUser.User.UserName : UserName,
                        isEntraId ? entraIdUser.Token : Password,
                        isEntraId ? RegistrationInputType.Jwt : RegistrationInputType.Normal));

                    // Refreshed inside the spinner before the result is checked, so the form
                    // reflects whatever state ISiteRemote now reports, even on failure.
                    UpdateRegistrationData(_siteRemote.RegistrationData);
                }

                if (result.Success == false)
                {
                    var errorType = ToErrorType(result.Error);
                    // NotFound means there is nothing left to remove on the server, so it is
                    // treated as done: the record is refreshed again and no error is shown.
                    if (errorType == RemoteErrorType.NotFound)
                    {
                        // The client device has been already unregistered and does not exist on the server anymore.
                        UpdateRegistrationData(_siteRemote.RegistrationData);
                        return;
                    }

                    Logger.Error($"Failed to unregister the client. Error: {result.Error.Message}");
                    await DisplayError(errorType);
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.Error($"Failed to unregister the client. {ex}");
                await DisplayError(RemoteErrorType.NotAuthorized);
                return;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to unregister the client. {ex}");
                await DisplayError(RemoteErrorType.Unknown, ex);
                return;
            }
        }

        /// <summary>
        /// Shows an OK-only message box with the localized text for the error type. When an
        /// exception is given, its message is appended after three line breaks.
        /// </summary>
        private async Task DisplayError(RemoteErrorType type, Exception exception = null)
        {
            if (exception != null)
            {
                await Application.DisplayDialog(new MessageBoxViewModel(GetString(ToMessageStringKey(type)) + $"\n\n\n{exception.Message}",
                    MessageBoxButtons.Ok, MessageBoxButtons.Ok, environment, localization, Logger, stringOptions));
            }
            else
            {
                await Application.DisplayDialog(new MessageBoxViewModel(GetString(ToMessageStringKey(type)),
                    MessageBoxButtons.Ok, MessageBoxButtons.Ok, environment, localization, Logger, stringOptions));
            }
        }

        /// <summary>
        /// Uses the server's numeric code as a RemoteErrorType only when the enum defines that
        /// value. A null error or an unknown code becomes Unknown.
        /// </summary>
        private RemoteErrorType ToErrorType(GarmeVan.SiteRemote.Error error)
        {
            return error != null && Enum.IsDefined(typeof(RemoteErrorType), error.Code)
                ? (RemoteErrorType)error.Code
                : RemoteErrorType.Unknown;
        }

        /// <summary>
        /// Maps each error type to its resource key. Any type not listed, Unknown included, falls
        /// back to the generic unknown-error key.
        /// </summary>
        private string ToMessageStringKey(RemoteErrorType type)
        {
            switch (type)
            {
                case RemoteErrorType.InsufficientRights:
                    return "RemoteClientRegistrationInsufficientRightsError";
                case RemoteErrorType.NotAuthorized:
                    return "RemoteClientRegistrationNotAuthorizedError";
                case RemoteErrorType.UserNotAuthenticated:
                    return "RemoteClientRegistrationUserNotAuthenticatedError";
                case RemoteErrorType.ItemNotFound:
                    return "RemoteClientRegistrationItemNotFoundError";
                case RemoteErrorType.InvalidAddress:
                    return "RemoteClientRegistrationInvalidAddressError";
                case RemoteErrorType.NotFound: return "RemoteClientRegistrationNotFoundError";
                case RemoteErrorType.ConnectFailure:
                    return "RemoteClientRegistrationConnectFailureError";
                case RemoteErrorType.NameResolutionFailure:
                    return "RemoteClientRegistrationNameResolutionFailureError";
                case RemoteErrorType.SecureChannelFailure:
                    return "RemoteClientRegistrationSecureChannelFailureError";
                case RemoteErrorType.TrustFailure:
                    return "RemoteClientRegistrationTrustFailureError";
                case RemoteErrorType.ServiceUnavailable:
                    return "RemoteClientRegistrationServiceUnavailableError";
                case RemoteErrorType.LicenseDoesNotCoverClient:
                    return "RemoteClientRegistrationLicenseDoesNotCoverClientError";
                case RemoteErrorType.TeamDoesNotHaveEnoughLicense:
                    return "RemoteClientRegistrationTeamDoesNotHaveEnoughLicenseError";
                case RemoteErrorType.MultipleDevicesWithNameExist:
                    return "RemoteClientRegistrationMultipleDevicesWithNameExistError";
                case RemoteErrorType.ExistsInRecycleBin:
                    return "RemoteClientRegistrationExistsInRecycleBinError";
                default:
                    return "RemoteClientRegistrationUnknownError";
            }
        }

        /// <summary>
        /// Going back leads to the main page without changing any registration state.
        /// </summary>
        private async Task OnBackCommandExecuted(object obj)
        {
            await Application.ChangePageViewModel<MainViewModel>();
        }

        /// <summary>
        /// Matches a loaded country against the current Country selection by exact Name.
        /// </summary>
        private bool ValidateCountry(Country c)
        {
            return c.Name == Country;
        }

        /// <summary>
        /// The command fields are read directly, so both commands must already exist when
        /// HostVerification raises PropertyChanged.
        /// </summary>
        private void HostVerificationOnPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            _registerCommand.FireChanged();
            _unregisterCommand.FireChanged();
        }

        /// <summary>
        /// Only the three inputs that affect verification start it again; every other property
        /// change is ignored.
        /// </summary>
        private void RemoteClientRegistrationViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Port) || e.PropertyName == nameof(ServerHost) || e.PropertyName == nameof(ValidateServerCertificate))
            {
                // The call is not awaited, so the handler returns at once and
                // HostVerificationViewModel reports its progress through its own property changes.
                HostVerification.UpdateAsync(
                    new HostVerificationViewModel.HostVerificationViewModelUpdateInput(ServerHost, Port,
                        !ValidateServerCertificate, _siteRemote?.RegistrationData));
                return;
            }
        }

        /// <summary>
        /// Reloads the record each time the page is shown, so the form matches the current
        /// registration after navigation.
        /// </summary>
        public override Task OnShow()
        {
            var siteRemoteRegistrationData = _siteRemote?.RegistrationData;
            UpdateRegistrationData(siteRemoteRegistrationData);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the record and resets the form. All address fields and credentials are blanked,
        /// then host, port, machine name and certificate validation are filled from the record, or
        /// from defaults when there is none.
        /// </summary>
        private void UpdateRegistrationData(RegistrationData data)
        {
            _registrationData = data;

            // Every property is assigned through its setter, so each reset raises notification and
            // re-queries the commands where the setter does so.
            City = string.Empty;
            HouseNumber = string.Empty;
            Notes = string.Empty;
            Phone = string.Empty;
            State = string.Empty;
            Street = string.Empty;
            ZipCode = string.Empty;
            Country = string.Empty;

            UserName = string.Empty;
            Password = string.Empty;

            // With no record, the form is prepared for a new registration: the local machine name,
            // an empty host, the localized default port and certificate validation switched on.
            if (IsNotRegistered)
            {
                MachineName = System.Environment.MachineName;
                ServerHost = string.Empty;
                Port = DefaultPort;

                UpdateValidateServerCertificate(true);
            }
            else
            {
                // With a record, the stored connection values are shown. Setting ServerHost this
                // way also queues a countries fetch for the registered server.
                MachineName = data.MachineName;
                ServerHost = data.ServerName;
                Port = data.Port;
                TeamName = data.TeamName;

                UpdateValidateServerCertificate(data.ValidateServerCertificate);
            }

            OnPropertyChanged(nameof(IsRegistered));
            OnPropertyChanged(nameof(IsNotRegistered));
        }
    }
}

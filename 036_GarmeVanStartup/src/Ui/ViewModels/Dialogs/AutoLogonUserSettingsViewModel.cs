/*
 * A dialog view model in which the user picks the credentials for automatic logon: either the
 * restricted user credentials supplied by the system service, or a custom user name, password and
 * domain. The dialog's result is the chosen credentials. The constructor fills the fields from the
 * initial credentials and decides which choice starts selected. It also starts a background fetch
 * that fills the user name and domain lists. On OK, the users service checks the credentials while
 * the application spinner runs; valid credentials complete the dialog and invalid ones show a
 * message box. Cancel completes the dialog with null.
 */
namespace GarmeVan.Startup.Ui.ViewModels.Dialogs;

using System;
using System.Linq;
using System.Threading.Tasks;

using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;

public sealed class AutoLogonUserSettingsViewModel : DialogBaseViewModel<UserCredentials>
{
    private readonly ApplicationViewModel _applicationViewModel;
    private readonly IGarmeVanServiceUsers _serviceUsers;
    /// <summary>
    /// Read once in the constructor from the system service. It is null when those credentials
    /// could not be obtained, and that is what makes RestrictedGarmeVanUserAvailable false.
    /// </summary>
    private readonly UserCredentials _userCredentialsGarmeVanUser;

    private bool _restrictedGarmeVanUserAvailable;
    private bool _useCustomUserCredentials;

    private SimpleCommand _cancelCommand;
    private SimpleCommand _okCommand;

    private string _userName = string.Empty;
    private string _password = string.Empty;
    private string _domain = string.Empty;
    /// <summary>
    /// Keeps the domain that was entered before IsAzureAD was switched on, so switching it off
    /// restores it. For example, Domain "CORP" becomes "AzureAD" and later returns to "CORP".
    /// </summary>
    private string _azureAD = string.Empty;
    /// <summary>
    /// Starts with a blank entry and the machine name. The background fetch keeps these same
    /// leading entries, so the list stays usable if the fetch fails.
    /// </summary>
    private string[] _domains = { string.Empty, Environment.MachineName };
    private string[] _userNames = { string.Empty };

    /// <summary>
    /// Gets or sets a bool indicating whether the user selected to enter an user name instead of using GarmeVan User.
    /// </summary>
    public bool UseCustomUserCredentials
    {
        get => _useCustomUserCredentials;
        set
        {
            // Both properties read this one field, so both raise change notifications.
            _useCustomUserCredentials = value;
            OnPropertyChanged(nameof(UseGarmeVanUserCredentials));
            OnPropertyChanged(nameof(UseCustomUserCredentials));
        }
    }

    /// <summary>
    /// Gets or sets a bool indicating whether <see cref="IGarmeVanServiceSystem.GarmeVanUserCredentials"/> can be used.
    /// This means such credentials could be obtained and that the service not rejected.
    /// </summary>
    public bool RestrictedGarmeVanUserAvailable
    {
        get => _restrictedGarmeVanUserAvailable;

        // Raises no change notification because it is only assigned in the constructor.
        private set => _restrictedGarmeVanUserAvailable = value;
    }

    /// <summary>
    /// Gets or sets a bool indicating whether the user selected to use the automatically obtained GarmeVan
    /// user credentials.
    /// </summary>
    public bool UseGarmeVanUserCredentials
    {
        // Has no storage of its own; it is the inverse of the custom flag.
        get => !_useCustomUserCredentials;
        set
        {
            _useCustomUserCredentials = !value;
            OnPropertyChanged(nameof(UseCustomUserCredentials));
            OnPropertyChanged(nameof(UseGarmeVanUserCredentials));
        }
    }

    public bool IsAzureAD
    {
        // Uses an exact, case-sensitive comparison, so a domain typed as "azuread" does not count.
        get => Domain == "AzureAD";
        set
        {
            if (value)
            {
                // If Domain already reads "AzureAD", an empty string is saved instead, so
                // switching off clears the domain rather than restoring "AzureAD".
                _azureAD = Domain == "AzureAD" ? string.Empty : Domain;
                Domain = "AzureAD";
            }
            else
            {
                Domain = _azureAD;
            }

            OnPropertyChanged(nameof(IsAzureAD));
            OnPropertyChanged(nameof(IsNotAzureAD));
        }
    }

    public bool IsNotAzureAD => !IsAzureAD;

    public string UserName
    {
        get => _userName;
        set
        {
            _userName = value;
            OnPropertyChanged(nameof(UserName));
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged(nameof(Password));
        }
    }

    public string Domain
    {
        get => _domain;
        set
        {
            _domain = value;
            OnPropertyChanged(nameof(Domain));
            // IsAzureAD and IsNotAzureAD are derived from Domain, so every domain change must also
            // notify them.
            OnPropertyChanged(nameof(IsAzureAD));
            OnPropertyChanged(nameof(IsNotAzureAD));
        }
    }

    public string[] Domains
    {
        get => _domains;
        set
        {
            _domains = value;
            OnPropertyChanged(nameof(Domains));
        }
    }

    public string[] UserNames
    {
        get => _userNames;
        set
        {
            _userNames = value;
            OnPropertyChanged(nameof(UserNames));
        }
    }

    /// <summary>
    /// Each command is created on first access and reused after that.
    /// </summary>
    public SimpleCommand OkCommand =>
        _okCommand ?? (_okCommand = new SimpleCommand(DoCheckCredentialsAndSubmitResultAsync, null));

    public SimpleCommand CancelCommand =>
        _cancelCommand ?? (_cancelCommand = new SimpleCommand(CancelDialog, null));

    public string GarmeVanUserString => GetString("Developer_Service_Users_LocalMachineUsers_GarmeVanUser");

    public string CustomUserString => GetString("Developer_Service_Users_LocalMachineUsers_UseCustomUser");

    public string DescriptionString => GetString("Developer_Service_Users_LocalMachineUsers_Description");

    public string UserNameString => GetString("Developer_Service_Users_LocalMachineUsers_UserName");

    public string PasswordString => GetString("Developer_Service_Users_LocalMachineUsers_Password");

    public string DomainString => GetString("Developer_Service_Users_LocalMachineUsers_Domain");

    public string AzureADString => GetString("Developer_Service_Users_LocalMachineUsers_AzureAD");

    public string OkButtonString => GetString("Developer_XmlEditor_TreeItem_EditAsMenu_StatusButtonOk");

    public string CancelButtonString => GetString("Developer_XmlEditor_TreeItem_EditAsMenu_StatusButtonCancel");

    public AutoLogonUserSettingsViewModel(
        UserCredentials initialAutoLogonCredentials,
        ApplicationViewModel applicationViewModel,
        IGarmeVanServiceUsers serviceUsers,
        IGarmeVanServiceSystem serviceSystem,
        IEnvironment environment,
        ILocalization localization,
        ILogger logger)
        : base(null, environment, localization, logger, null)
    {
        _applicationViewModel = applicationViewModel;
        _userCredentialsGarmeVanUser = serviceSystem.GarmeVanUserCredentials;
        _serviceUsers = serviceUsers;
        RestrictedGarmeVanUserAvailable = _userCredentialsGarmeVanUser != null;

        if (initialAutoLogonCredentials != null)
        {
            UserName = initialAutoLogonCredentials.UserName;
            Password = initialAutoLogonCredentials.Password;
            Domain = initialAutoLogonCredentials.Domain;
        }

        // The service user starts selected only when its credentials exist and the initial
        // credentials belong to that same user; in every other case, including null initial
        // credentials, the custom choice starts selected. The text fields keep the initial values
        // either way.
        UseGarmeVanUserCredentials =
            RestrictedGarmeVanUserAvailable &&
            (initialAutoLogonCredentials?.IsSameUser(_userCredentialsGarmeVanUser) ?? false);

        // The call is not awaited, so the constructor returns at once. The lists update through
        // their setters when the results arrive, and failures are caught inside the method.
        FetchLocalMachineDomainAndUserNamesAsync();
    }

    private UserCredentials GetUserCredentialsFromGui()
    {
        // When the service user is selected, the stored service credentials object is returned and
        // the text fields are ignored.
        return UseGarmeVanUserCredentials
            ? _userCredentialsGarmeVanUser
            : new UserCredentials(UserName, Password, Domain);
    }

    private async Task FetchLocalMachineDomainAndUserNamesAsync()
    {
        try
        {
            var userNames = await _serviceUsers.GetLocalMachineUserNames(10);
            // A blank entry is put first so the user list always offers an empty choice.
            UserNames = new[] { string.Empty }.Concat(userNames).ToArray();
        }
        catch
        {
            // ignored
        }

        // This is a separate try block, so a failed domain lookup does not discard the user names
        // already loaded.
        try
        {
            // The fetched domain names are placed after the same blank entry and machine name used
            // as the initial list.
            var domainNames = await _serviceUsers.GetDomainNames(10);
            // AzureAD does not show up in domain names, but can be used:
            // https://learn.microsoft.com/de-de/entra/identity/devices/howto-vm-sign-in-azure-ad-windows
            Domains = new[] { string.Empty, Environment.MachineName }.Concat(domainNames).ToArray();

        }
        catch
        {
            // ignored
        }
    }

    public override string Title => GetString("MessagingService_WindowTitle");

    protected override string GetIconFileName()
    {
        return "AutoLogonUserSettings";
    }

    private void CancelDialog(object o)
    {
        // A null result tells the caller the dialog was cancelled.
        CompleteWith(null);
    }

    private async Task DoCheckCredentialsAndSubmitResultAsync(object o)
    {
        CredentialsVerificationResult credentialsVerificationResult;

        // The spinner is disposed as soon as verification ends, even if it throws, before the
        // result is handled.
        using (_applicationViewModel.Spin())
        {
            credentialsVerificationResult = await _serviceUsers.VerifyCredentials(GetUserCredentialsFromGui());
        }

        if (credentialsVerificationResult.Valid)
        {
            // The credentials are rebuilt from the current fields, so in custom mode this is a new
            // instance rather than the one that was verified.
            CompleteWith(GetUserCredentialsFromGui());
        }
        else
        {
            // Stays empty when the service gives no reason. Otherwise it adds a colon, a blank
            // line, a localized heading, a colon, another blank line and the reason, e.g.
            // "<failure text>:\n\n<heading>:\n\nWrong password".
            var invalidReason = string.IsNullOrEmpty(credentialsVerificationResult.InvalidReason)
                ? string.Empty
                : $":{Environment.NewLine}{Environment.NewLine}{GetString("SKVerificationErrorReason_TLT")}" +
                $":{Environment.NewLine}{Environment.NewLine}{credentialsVerificationResult.InvalidReason}";

            // The dialog is not completed here, so after the message box closes the user can
            // correct the input and press OK again.
            await _applicationViewModel.DisplayDialog(new MessageBoxViewModel(
                $"{GetString("MessageBox_SystemUserCredentialsVerificationFailed")}{invalidReason}",
                MessageBoxButtons.Ok, MessageBoxButtons.Ok,
                environment, localization, logger, stringOptions));
        }
    }
}

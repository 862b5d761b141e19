/*
 * A settings page that edits the startup settings owned by the main page view model. The
 * constructor copies the main page's StartSettings into this page's fields, and the bound toggles
 * change only those fields. Save builds a new StartupSettings from them and writes it back to the
 * main page before navigating there. Import and Export use file dialogs and the main view model's
 * file methods. Two sub-dialogs built from the DryIoc container edit the emergency key combos and
 * the auto-logon credentials. AutoStartAll and AutoStartRestrictedUser share one stored flag, and
 * several Enabled properties derive from it and from AutoLogon, so setters notify all of those
 * dependents.
 */
namespace GarmeVan.Startup.Ui.ViewModels.Pages;

using System;
using System.IO;
using System.Threading.Tasks;

using DryIoc;

using Microsoft.Win32;

using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.Startup.Ui.ViewModels.Dialogs;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;

public sealed class AutoStartSettingsViewModel : ApplicationPageViewModel
{
    /// <summary>
    /// Used only to create the two sub-dialog view models, with per-call parameter overrides.
    /// </summary>
    private readonly IContainer   container;
    /// <summary>
    /// Source of the current, default and GarmeVan-user settings, and the place where Save writes
    /// its result.
    /// </summary>
    private readonly MainViewModel mainViewModel;
    private          bool        restrictedGarmeVanUserAvailable;
    /// <summary>
    /// Changed only through the key combo dialog or when settings are loaded; no change
    /// notification is raised because nothing binds to it.
    /// </summary>
    private          KeyCombo[]    emergencyKeyCombos;
    private          UserCredentials guiUserCredentials;
    /// <summary>
    /// The only storage behind both AutoStartAll and AutoStartRestrictedUser; false means
    /// restricted-user mode.
    /// </summary>
    private          bool        autoStartAll;
    private          SimpleCommand cancelCommand;
    private          SimpleCommand changeAutoLogonUserCommand;
    private          SimpleCommand changeKeyboardDriverSettingsCommand;
    private          SimpleCommand exportCommand;
    private          SimpleCommand importCommand;
    private          SimpleCommand resetDefaultsCommand;
    private          SimpleCommand saveCommand;
    /// <summary>
    /// These initial values are replaced in the constructor by InitializeFromSettings.
    /// </summary>
    private          bool        autoLogon = true;
    private          bool        deactivateKeyboard = true;

    public AutoStartSettingsViewModel(ApplicationViewModel   applicationViewModel = null,
                                      IContainer container                = null,
                                      IGarmeVanServiceSystem serviceSystem = null,
                                      Modules.Contracts.Environment.IEnvironment    environment   = null,
                                      Modules.Contracts.Localization.ILocalization  localization  = null,
                                      Modules.Contracts.Logger.ILogger              logger        = null,
                                      Modules.Contracts.Localization.GetStringOptions stringOptions = null) : base(
        applicationViewModel,
        environment,
        localization,
        logger,
        stringOptions)
    {
        this.container      = container;
        // This must resolve before the next line, because InitializeFromSettings reads the main
        // page's StartSettings.
        this.mainViewModel  = applicationViewModel.FindPageViewModel<MainViewModel>();
        this.InitializeFromSettings(this.mainViewModel.StartSettings);
        // True only when a service system was injected and it reports GarmeVan user credentials; a
        // null serviceSystem gives false.
        this.RestrictedGarmeVanUserAvailable = serviceSystem?.GarmeVanUserCredentials is not null;
    }

    public override Task OnShow()
    {
        // Restricted-user mode cannot be kept without that user, so the page switches to auto
        // start for all. Setting AutoStartRestrictedUser to false sets AutoStartAll to true, and
        // that branch leaves AutoLogon and DeactivateKeyboard untouched.
        if (!this.RestrictedGarmeVanUserAvailable &&
            this.AutoStartRestrictedUser)
        {
            this.AutoStartRestrictedUser = false;
        }

        return base.OnShow();
    }

    public bool RestrictedGarmeVanUserAvailable
    {
        get => this.restrictedGarmeVanUserAvailable;
        private set => this.restrictedGarmeVanUserAvailable = value;
    }

    private KeyCombo[] EmergencyKeyCombos => this.emergencyKeyCombos;

    private void SetEmergencyKeyCombos(KeyCombo[] value) => this.emergencyKeyCombos = value;

    private UserCredentials GuiUserCredentials => this.guiUserCredentials;

    private void SetGuiUserCredentials(UserCredentials value) => this.guiUserCredentials = value;

    /// <summary>
    /// Builds settings from the page's current state, including edits that are not saved yet.
    /// ShellReplacement is fixed to true. FullKeyboardBlockOnStartup comes from the masked
    /// DeactivateKeyboard getter, so it is false whenever AutoLogon is off.
    /// </summary>
    private StartupSettings GetSpecifiedSettings()
    {
        var settings = new StartupSettings
                       {
                           AutoLogon                    = this.AutoLogon,
                           FullKeyboardBlockOnStartup = this.DeactivateKeyboard,
                           ShellReplacement             = true,
                           ShellReplacementForSkUserOnly = this.AutoStartRestrictedUser,
                           AutoLogonCredentials         = this.GuiUserCredentials,
                           EmergencyKeyCombos           = this.EmergencyKeyCombos
                       };

        // Hands the main view model's GarmeVan user credentials to the settings object before it
        // is returned.
        settings.EnsureAutologonCredentials(this.mainViewModel.GarmeVanUserCredentials);

        return settings;
    }

    /// <summary>
    /// The setters below interact, so their order decides the result. Key combos and credentials
    /// are set first without notification. Trace: ShellReplacementForSkUserOnly true,
    /// FullKeyboardBlockOnStartup false, AutoLogon true. The keyboard flag is set to false, the
    /// restricted-user setter then forces AutoLogon and DeactivateKeyboard to true, and the page
    /// ends with the keyboard block on. If AutoLogon is false, the final line clears the keyboard
    /// flag.
    /// </summary>
    private void InitializeFromSettings(StartupSettings startupSettings)
    {
        this.SetEmergencyKeyCombos(startupSettings.EmergencyKeyCombos);
        this.SetGuiUserCredentials(startupSettings.AutoLogonCredentials);
        
        this.DeactivateKeyboard      = startupSettings.FullKeyboardBlockOnStartup;
        this.AutoStartRestrictedUser = startupSettings.ShellReplacementForSkUserOnly;
        this.AutoLogon               = startupSettings.AutoLogon;
    }
    /// <summary>
    /// Turning auto-logon off also clears the stored keyboard flag, and turning it back on does not
    /// restore that flag. Every property derived from AutoLogon is then notified.
    /// </summary>
    public bool AutoLogon
    {
        get => this.autoLogon;
        set
        {
            this.autoLogon = value;

            if (!this.autoLogon)
            {
                this.DeactivateKeyboard = false;
            }
            
            this.OnPropertyChanged(nameof(this.AutoLogon));
            this.OnPropertyChanged(nameof(this.DeactivateKeyboardToggleEnabled));
            this.OnPropertyChanged(nameof(this.AutoLogonSettingsEnabled));
            this.OnPropertyChanged(nameof(this.KeyboardSettingsEnabled));
            this.OnPropertyChanged(nameof(this.AutoLogonToggleEnabled));
        }
    }

    /// <summary>
    /// In restricted-user mode the auto-logon and keyboard toggles are locked, because that mode
    /// forces both on.
    /// </summary>
    public bool AutoLogonToggleEnabled => !this.AutoStartRestrictedUser;
    
    public bool AutoLogonSettingsEnabled => this.AutoLogon && !this.AutoStartRestrictedUser;

    public bool DeactivateKeyboardToggleEnabled => !this.AutoStartRestrictedUser && this.AutoLogon;
    
    /// <summary>
    /// Follows the effective DeactivateKeyboard value, so it is false while AutoLogon is off even
    /// if the stored flag is true.
    /// </summary>
    public bool KeyboardSettingsEnabled => this.DeactivateKeyboard;

    public bool DeactivateKeyboard
    {
        // The stored flag is masked by AutoLogon; the setter below writes it unmasked.
        get => this.AutoLogon && this.deactivateKeyboard;
        set
        {
            
            this.deactivateKeyboard = value;
            
            this.OnPropertyChanged(nameof(this.DeactivateKeyboard));
            this.OnPropertyChanged(nameof(this.KeyboardSettingsEnabled));
        }
    }

    /// <summary>
    /// Switching to restricted-user mode (false) forces AutoLogon and DeactivateKeyboard on.
    /// Switching to all users keeps their current values. AutoStartRestrictedUser and every derived
    /// Enabled property are notified, because they read this flag.
    /// </summary>
    public bool AutoStartAll
    {
        get => this.autoStartAll;
        set
        {
            this.autoStartAll = value;

            if (!this.autoStartAll)
            {
                this.AutoLogon           = true;
                this.DeactivateKeyboard = true;
            }
            
            this.OnPropertyChanged(nameof(this.AutoStartRestrictedUser));
            this.OnPropertyChanged(nameof(this.AutoLogonToggleEnabled));
            this.OnPropertyChanged(nameof(this.AutoLogonSettingsEnabled));
            this.OnPropertyChanged(nameof(this.DeactivateKeyboard));
            this.OnPropertyChanged(nameof(this.DeactivateKeyboardToggleEnabled));
            this.OnPropertyChanged(nameof(this.KeyboardSettingsEnabled));
        }
    }

    /// <summary>
    /// An inverted view of AutoStartAll, so setting either one updates both.
    /// </summary>
    public bool AutoStartRestrictedUser
    {
        get => !this.AutoStartAll;
        set => this.AutoStartAll = !value;
    }
    
    /// <summary>
    /// The command is created once and cached in its field. The open dialog requires an existing
    /// file but not an existing path.
    /// </summary>
    public SimpleCommand ImportCommand => this.importCommand ??= new SimpleCommand(
        async _ =>
        {
            var openFileDialog = new OpenFileDialog
                                 {
                                     AddExtension     = true,
                                     CheckFileExists  = true,
                                     CheckPathExists  = false,
                                     DefaultExt       = ".ssk",
                                     FileName         = "Startup",
                                     Filter           = "GarmeVan startup settings (*.ssk)|*.ssk|All files (*.*)|*.*"
                                 };

            // ShowDialog returns a nullable bool; null is treated like Cancel.
            if (openFileDialog.ShowDialog() ?? false)
            {
                try
                {
                    var startSettings = this.mainViewModel.ImportStartSettings(openFileDialog.FileName);

                    // A null import result is turned into an exception, so it reaches the catch
                    // below and the user sees a message box. The page is updated only when the
                    // import returns settings.
                    this.InitializeFromSettings(startSettings ?? throw new FileNotFoundException("Import startup settings failed; Settings file not found"));
                    this.Logger.Info("Startup settings imported from " + openFileDialog.FileName);
                }
                catch (Exception exception)
                {
                    // Any failure while reading or applying the file is logged in full, and only
                    // the exception message is shown to the user.
                    this.Logger.Error($"Import failed, exception: {exception}");

                    await this.Application.DisplayDialog(new MessageBoxViewModel(exception.Message,
                                                                                 enabledButtons:
                                                                                 MessageBoxButtons.Ok,
                                                                                 MessageBoxButtons.Ok,
                                                                                 this.environment,
                                                                                 this.localization,
                                                                                 this.Logger,
                                                                                 stringOptions: this.stringOptions));
                }
            }
        });

    /// <summary>
    /// Exports the page's current, possibly unsaved, state rather than the main page's
    /// StartSettings.
    /// </summary>
    public SimpleCommand ExportCommand => this.exportCommand ??= new SimpleCommand(
        async _ =>
        {
            var saveFileDialog = new SaveFileDialog
                                 {
                                     AddExtension     = true,
                                     CheckFileExists  = false,
                                     CheckPathExists  = false,
                                     CreatePrompt     = false,
                                     DefaultExt       = ".ssk",
                                     FileName         = "Startup",
                                     Filter           = "GarmeVan startup settings (*.ssk)|*.ssk|All files (*.*)|*.*",
                                 };

            if (saveFileDialog.ShowDialog() ?? false)
            {
                try
                {
                    var settings = this.GetSpecifiedSettings();
                    this.mainViewModel.ExportStartSettings(saveFileDialog.FileName, settings);
                    this.Logger.Info("Startup settings exported");
                }
                catch (Exception exception)
                {
                    this.Logger.Error($"Export failed, exception: {exception}");

                    await this.Application.DisplayDialog(new MessageBoxViewModel(exception.Message,
                                                                                 enabledButtons:
                                                                                 MessageBoxButtons.Ok,
                                                                                 MessageBoxButtons.Ok,
                                                                                 this.environment,
                                                                                 this.localization,
                                                                                 this.Logger,
                                                                                 stringOptions: this.stringOptions));
                }
            }
        });

    /// <summary>
    /// The dialog view model gets this page's current key combos and the application view model as
    /// constructor parameters. Everything else is resolved from the container.
    /// </summary>
    public SimpleCommand ChangeKeyboardDriverSettingsCommand => this.changeKeyboardDriverSettingsCommand ??= new SimpleCommand(
        async _ =>
        {
            var emergencyKeyboardDriverKeyComboViewModel = this.container.New<EmergencyKeyboardDriverKeyComboViewModel>(
                Made.Of(parameters: Parameters.Of
                                              .Type<KeyCombo[]>(_ => this.EmergencyKeyCombos)
                                              .Type<ApplicationViewModel>(_ => this.Application)),
                RegistrySharing.CloneButKeepCache);
        
            var result = await this.Application.DisplayDialog(emergencyKeyboardDriverKeyComboViewModel);

            // A null result means the dialog was dismissed, and the current combos stay unchanged.
            if (result is { })
            {
                this.SetEmergencyKeyCombos(result);
            }
        });

    /// <summary>
    /// Works like the key combo command, but passes and receives the auto-logon credentials.
    /// </summary>
    public SimpleCommand ChangeAutoLogonUserCommand => this.changeAutoLogonUserCommand ??= new SimpleCommand(
        async _ =>
        {
            var autoLogonUserSettingsViewModel = this.container.New<AutoLogonUserSettingsViewModel>(
                Made.Of(parameters: Parameters.Of
                                              .Type<UserCredentials>(_ => this.GuiUserCredentials)
                                              .Type<ApplicationViewModel>(_ => this.Application)),
                RegistrySharing.CloneButKeepCache);

            var result = await this.Application.DisplayDialog(autoLogonUserSettingsViewModel);

            if (result is { })
            {
                this.SetGuiUserCredentials(result);
            }
        });

    public SimpleCommand SaveCommand => this.saveCommand ??= new SimpleCommand(
        async _ =>
        {
            // In restricted-user mode, auto-logon uses the GarmeVan user's credentials in place of
            // any chosen user. This field keeps them even if the mode is changed later.
            if (this.AutoStartRestrictedUser)
            {
                this.SetGuiUserCredentials(this.mainViewModel.GarmeVanUserCredentials);
            }

            // Without credentials the user gets the localized "EnterAutoLogonUser" message and
            // stays on this page. Nothing is written back.
            if (this.GuiUserCredentials is null)
            {
                await this.Application.DisplayDialog(new MessageBoxViewModel(this.GetString("EnterAutoLogonUser"),
                                                                             enabledButtons:
                                                                             MessageBoxButtons.Ok,
                                                                             MessageBoxButtons.Ok,
                                                                             this.environment,
                                                                             this.localization,
                                                                             this.Logger,
                                                                             stringOptions: this.stringOptions));
            }
            else
            {
                // The page's state reaches the main view model only here; the other commands
                // change only this page's fields.
                this.mainViewModel.StartSettings = this.GetSpecifiedSettings();
                await this.Application.ChangePageViewModel<MainViewModel>();
            }
        });

    public SimpleCommand CancelCommand => this.cancelCommand ??= new SimpleCommand(
        async _ =>
        {
            // Main StartSettings is unchanged since the last Save, so reloading from it discards
            // every edit made on this page.
            this.InitializeFromSettings(this.mainViewModel.StartSettings);
            await this.Application.ChangePageViewModel<MainViewModel>();
        });

    public SimpleCommand ResetDefaultsCommand => this.resetDefaultsCommand ??= new SimpleCommand(
        parameter =>
        {
            // Defaults are loaded into the page only; they take effect once Save writes them back.
            var defaultStartSettings = this.mainViewModel.DefaultStartSettings;
            this.InitializeFromSettings(defaultStartSettings);
        });

    #region Localization

        /// <summary>
        /// Each label is looked up on every read through GetString with the resource key shown; for
        /// example, AutoStartAllString uses the key "Up".
        /// </summary>
        public string GeneralString => this.GetString("General");
        
        public string ImportExportString => this.GetString("ImportExport");

        public string AutoStartAllString => this.GetString("Up");

        public string AutoStartRestrictedUserString => this.GetString("GarmeVanUserOnly");

        public string AutoLogonString => this.GetString("Autologon");

        public string DeactivateKeyboardString => this.GetString("BlockKeyboard");
        
        public string ImportString => this.GetString("Import");
        
        public string ExportString => this.GetString("Export");

        public string ResetDefaultsString => this.GetString("ResetDefaults");

        public string ImportButtonString => this.GetString("ButtonImport");

        public string ExportButtonString => this.GetString("ButtonExport");
        
        public string SaveString => this.GetString("Save");

        public string CancelString => this.GetString("Cancel");

    #endregion
}

/*
 * Page view model for the startup tool's main screen. The constructor stores the injected
 * services, then loads configuration through two local named-pipe message clients. Start settings
 * are kept as JSON in a fixed file under the common application data folder: reading them falls
 * back to built-in defaults, and applying them writes the file again. The cached commands start
 * either the test-mode flow or the auto-start flow. Each flow confirms through dialogs, calls the
 * startup and runtime services, and shuts the WPF application down only on success. The remaining
 * commands switch to other pages.
 */
using GarmeVan.Common.Module;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.User;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Startup.Ui.ViewModels.Dialogs;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Startup.Ui.ViewModels.Pages
{
  public sealed class MainViewModel : ApplicationPageViewModel
  {
    private SimpleCommand m_ConfigAutoStartCmd;
    private SimpleCommand m_RunSetClientCmd;
    private SimpleCommand m_RunRegisterCmd;
    private SimpleCommand m_RunAutoStartCmd;
    private SimpleCommand m_RunTestModeCmd;
    private readonly SafeConfigLoader m_ConfigLoader;
    private readonly IFileSystem m_FileSystem;
    private readonly IGarmeVanServiceKeyboardDriver m_KeyboardDriver;
    private readonly IGarmeVanServiceRuntime m_Runtime;
    private readonly IGarmeVanServiceStartup m_Startup;
    private readonly IGarmeVanServiceSystem m_System;
    private readonly IGarmeVanServiceUsers m_Users;

    /// <summary>
    /// Every parameter defaults to null and nothing here checks for null, so a missing service only
    /// fails when a member that uses it runs.
    /// </summary>
    public MainViewModel(ApplicationViewModel applicationViewModel = null, IFileSystem serviceFileSystem = null, IGarmeVanServiceUsers serviceUsers = null, IGarmeVanServiceSystem serviceSystem = null, IGarmeVanServiceKeyboardDriver serviceKeyboardDriver = null, IGarmeVanServiceRuntime serviceRuntime = null, Modules.Contracts.Environment.IEnvironment environment = null, Modules.Contracts.Localization.ILocalization localization = null, Modules.Contracts.Logger.ILogger logger = null, IGarmeVanServiceStartup serviceStartup = null, GetStringOptions stringOptions = null)
      : base(applicationViewModel, environment, localization, logger, stringOptions)
    {
      m_Users = serviceUsers;
      m_System = serviceSystem;
      m_KeyboardDriver = serviceKeyboardDriver;
      m_Runtime = serviceRuntime;
      m_FileSystem = serviceFileSystem;
      m_Startup = serviceStartup;
      // Both clients are disposed when this block ends, so the loader is built and Load is called
      // while they are still open.
      using (var messageClient = NetPipeClient.MessageClient(MessageServerNames.Service, "."))
      using (var contentServiceMessageClient = NetPipeClient.MessageClient(MessageServerNames.ContentService, "."))
      {
        messageClient.Start(1000, true);
        contentServiceMessageClient.Start(1000, true);
        m_ConfigLoader = new SafeConfigLoader(messageClient, contentServiceMessageClient);
        m_ConfigLoader.Load();
      }
    }

    /// <summary>
    /// The getter and the setter both expand the same path, so an export is what the next import
    /// reads.
    /// </summary>
    public StartupSettings StartSettings
    {
      get
      {
        try
        {
          // A missing file makes ImportStartSettings return null, which selects the defaults. Any
          // exception from reading or parsing the file is also swallowed and answered with the
          // defaults.
          return ImportStartSettings(environment.Expand("%commonappdata%\\GarmeVan\\Startup\\Startup.sks", null)) ?? DefaultStartSettings;
        }
        catch
        {
          return DefaultStartSettings;
        }
      }
      // Unlike the getter, the setter does not catch anything, so write errors reach the caller.
      set => ExportStartSettings(environment.Expand("%commonappdata%\\GarmeVan\\Startup\\Startup.sks", null), value);
    }

    public UserCredentials GarmeVanUserCredentials => m_System.GarmeVanUserCredentials;

    /// <summary>
    /// Builds a new object on each read, so callers can change it without affecting later reads.
    /// Emergency key combos come from the keyboard driver service and the auto-logon credentials
    /// from the system service.
    /// </summary>
    public StartupSettings DefaultStartSettings
    {
      get
      {
        var result = new StartupSettings
        {
          FullKeyboardBlockOnStartup = true,
          ShellReplacementForSkUserOnly = true,
          ShellReplacement = true,
          AutoLogon = true,
          EmergencyKeyCombos = m_KeyboardDriver.DefaultEmergencyKeyCombos
        };

        result.AutoLogonCredentials = GarmeVanUserCredentials;
        return result;
      }
    }

    /// <summary>
    /// Removal is awaited before the run call, so if removal throws, nothing is run and the
    /// exception goes to RunTestModeFeatures.
    /// </summary>
    private async Task RemoveStartSettingsAndRun()
    {
      await m_Startup.RemoveStartupSettingsAsync();
      m_Runtime.RunGarmeVanOnce();
    }

    public void ExportStartSettings(string filePath, StartupSettings startupSettings)
    {
      var jsonObject = startupSettings.ToJson(true);
      // Blocks on the asynchronous write so that the caller sees its completion or its exception
      // before continuing.
      m_FileSystem.WriteAllTextAsync(filePath, jsonObject.ToString()).GetAwaiter().GetResult();
    }

    public StartupSettings ImportStartSettings(string filePath)
    {
      // Returns null only when the file does not exist. Otherwise the parsed settings also receive
      // the current system credentials.
      return !m_FileSystem.Exists(filePath) ? null : StartupSettings.FromJson(m_FileSystem.ReadAllTextAsync(filePath).GetAwaiter().GetResult(), true, GarmeVanUserCredentials);
    }

    /// <summary>
    /// Test mode continues only if the escape-possibilities dialog returns Ok. A failure is logged
    /// and shown, and the application stays open.
    /// </summary>
    private async Task RunTestModeFeatures()
    {
      var result = await Application.DisplayDialog(new EscapePossibilitiesViewModel(TestModeTitleString, m_ConfigLoader, environment, localization, Logger, stringOptions));
      if(result != MessageBoxResult.Ok)
        return;
      try
      {
        await RemoveStartSettingsAndRun();
        Logger.Info("Client Test Mode press", "StartupTool");
      }
      catch(Exception ex)
      {
        Logger.Error($"Client Test Mode press. Exception: {ex}", "StartupTool");
        await Application.DisplayDialog(new MessageBoxViewModel(ex.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, environment, localization, Logger, stringOptions));
        return;
      }
      // Reached only after RemoveStartSettingsAndRun succeeded.
      System.Windows.Application.Current.Shutdown();
    }

    private async Task ApplyStartupSettings()
    {
      // Settings come from the file, or from the defaults if the file is missing or unreadable.
      var startupSettings = StartSettings;
      if(startupSettings.AutoLogon)
      {
        // Credentials are verified only when auto logon is on. With auto logon off, the flow goes
        // straight to the escape-possibilities dialog.
        var credentialCheckResult = default(CredentialsVerificationResult);
        try
        {
          credentialCheckResult = await m_Users.VerifyCredentials(startupSettings.AutoLogonCredentials);
        }
        catch(Exception e)
        {
          // An exception from verification becomes an invalid result carrying its trimmed message,
          // so both kinds of failure reach the same dialog.
          credentialCheckResult = new CredentialsVerificationResult
          {
            Valid = false,
            InvalidReason = e.Message.Trim()
          };
        }

        if(!credentialCheckResult.Valid)
        {
          // With an empty reason the dialog shows only the localized InvalidCredentials text. With
          // a reason of "x" it shows that text, a newline, the localized "Reason" label, a newline
          // and then "x".
          var reason = string.IsNullOrEmpty(credentialCheckResult.InvalidReason) ? string.Empty : $"{System.Environment.NewLine}{GetString("Reason", null)}{System.Environment.NewLine}{credentialCheckResult.InvalidReason}";
          await Application.DisplayDialog(new MessageBoxViewModel($"{GetString("InvalidCredentials", null)}{reason}", MessageBoxButtons.Ok, MessageBoxButtons.Ok, environment, localization, Logger, stringOptions));
          return;
        }
      }

      var result = await Application.DisplayDialog(new EscapePossibilitiesViewModel(AutoStartTitleString, m_ConfigLoader, environment, localization, Logger, stringOptions));
      if(result != MessageBoxResult.Ok)
        return;
      // Yes applies the settings and reboots, No applies them without rebooting, and Cancel
      // aborts. Yes is the default button.
      result = await Application.DisplayDialog(new MessageBoxViewModel(GetString("ConfirmRestart", null), MessageBoxButtons.Yes | MessageBoxButtons.No | MessageBoxButtons.Cancel, MessageBoxButtons.Yes, environment, localization, Logger, stringOptions));
      if(result == MessageBoxResult.Cancel)
        return;
      var reboot = result == MessageBoxResult.Yes;

      try
      {
        // The order matters: the service applies the settings first, the file is written only if
        // that succeeds, and the reboot is requested last. An exception at any step skips the
        // steps after it.
        await m_Startup.ApplyStartupSettingsAsync(startupSettings);
        ExportStartSettings(environment.Expand("%commonappdata%\\GarmeVan\\Startup\\Startup.sks", null), startupSettings);
        if(reboot)
          m_System.Reboot();
        Logger.Info("Client AutoStart finished", "StartupTool");
      }
      catch(Exception ex)
      {
        Logger.Error($"Client AutoStart press. Exception: {ex}", "StartupTool");
        await Application.DisplayDialog(new MessageBoxViewModel(ex.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, environment, localization, Logger, stringOptions));
        return;
      }
      // The application shuts down only when every step in the try block succeeded.
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Each command is created on first access and cached in its field, so bindings always get the
    /// same instance.
    /// </summary>
    public ICommand RunTestModeCommand => m_RunTestModeCmd ??= new SimpleCommand(_ => RunTestModeFeatures());

    public ICommand RunAutoStartCommand => m_RunAutoStartCmd ??= new SimpleCommand(_ => ApplyStartupSettings());

    public ICommand ConfigAutoStartCommand => m_ConfigAutoStartCmd ??= new SimpleCommand(_ => ConfigAutoStart());

    public ICommand RegisterCommand => m_RunRegisterCmd ??= new SimpleCommand(_ => Register());

    public ICommand ConfigClientCommand => m_RunSetClientCmd ??= new SimpleCommand(_ => ConfigClient());

    /// <summary>
    /// The localized strings are looked up again on every read, not cached.
    /// </summary>
    public string RunString => GetString("RunTitle", null);

    public string SettingsString => GetString("SettingsTitle", null);

    public string TestModeTitleString => GetString("TestModeTitle", null);

    public string TestModeDescriptionString => GetString("TestModeDescription", null);

    public string AutoStartTitleString => GetString("AutoStartTitle", null);

    public string AutoStartDescriptionString => GetString("AutoStartDescription", null);

    public string RegisterTitleString => GetString("ClientRegistration", null);

    public string RegisterDescriptionString => GetString("ClientRegistrationDescription", null);

    public string ClientConfigTitleString => GetString("ClientConfiguration", null);

    public string ClientConfigDescriptionString => GetString("ClientConfigurationDescription", null);

    /// <summary>
    /// This method and the two after it only switch the application to another page view model.
    /// </summary>
    private async Task ConfigClient()
    {
      await Application.ChangePageViewModel<LocalClientSettingsViewModel>();
    }

    private async Task Register()
    {
      await Application.ChangePageViewModel<RemoteClientRegistrationViewModel>();
    }

    private async Task ConfigAutoStart()
    {
      await Application.ChangePageViewModel<AutoStartSettingsViewModel>();
    }
  }
}

/*
 * Backs a settings page that edits the client settings stored on the local machine. OnShow loads
 * them from the expanded client-settings path into the settings field, or starts from a new
 * ClientSettings when no file exists. The import and device commands change that one shared object
 * and write it straight back to the same path through SaveCurrentSettings. Export writes it to a
 * path the user picks. OnShow therefore has to finish before the import, export or device commands
 * run. Failures are shown in a message box rather than rethrown, and some of these paths also log
 * them.
 */
#pragma warning disable RCS1108

using System;
using System.Threading.Tasks;
using System.Windows;
using DryIoc;
using JsonRPC;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Startup.Ui.ViewModels.Dialogs;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using MessageBoxResult = GarmeVan.Startup.Ui.ViewModels.Dialogs.MessageBoxResult;

namespace GarmeVan.Startup.Ui.ViewModels.Pages
{
    /// <summary>
    /// Page view model whose commands each edit the single in-memory ClientSettings instance held
    /// in the settings field.
    /// </summary>
    public sealed class LocalClientSettingsViewModel : ApplicationPageViewModel
    {
        readonly IContainer container;
        /// <summary>
        /// Holds the keyboard driver service's IsGarmeVanDriverActive value, captured once at
        /// construction and never refreshed.
        /// </summary>
        readonly bool hasNoDriver;
        readonly IFileSystem fileSystem;
        ClientSettings settings;
        SimpleCommand backCommand;
        SimpleCommand importCommand;
        SimpleCommand exportCommand;
        SimpleCommand plugAndPlayDevicesCommand;
        SimpleCommand inputDevicesCommand;
        SimpleCommand defaultPrinterCommand;

        #region Constructors ******************************************************************************************

        public LocalClientSettingsViewModel(ApplicationViewModel applicationViewModel = null, IContainer container = null, IGarmeVanServiceKeyboardDriver serviceKeyboardDriver = null, IFileSystem fileSystem = null, IEnvironment environment = null, ILocalization localization = null, ILogger logger = null, GetStringOptions stringOptions = null) : base(applicationViewModel, environment, localization, logger, stringOptions)
        {
            this.container = container;
            // The null-conditional and the false fallback mean that, with no driver service
            // injected, the field is false and HasNoDriverVisibility returns Visible.
            this.hasNoDriver = serviceKeyboardDriver?.IsGarmeVanDriverActive ?? false;
            this.fileSystem = fileSystem;
        }

        #endregion Constructors ***************************************************************************************

        #region Properties *********************************************************************************************

        public Visibility HasNoDriverVisibility
        {
            get
            {
                // A true field collapses the element bound to this property, and a false one shows
                // it.
                if (this.hasNoDriver)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        #endregion Properties ******************************************************************************************

        #region Methods ************************************************************************************************

        public override async Task OnShow()
        {
            // The spinner scope is disposed when loading ends, whether it succeeds or throws.
            using (this.Application.Spin())
            {
                // Loading has no try/catch, so a read or JSON error propagates out of OnShow and
                // the settings field keeps its previous value.
                this.settings = await this.LoadClientSettings();
            }
        }

        private string GetActiveSettingsFileName()
        {
            // Expanded through the environment on every call, so loading, importing and every save
            // all target the same resolved path.
            return this.environment.Expand(SettingsFileNames.ClientSettings);
        }

        private async Task<ClientSettings> LoadClientSettings()
        {
            // A missing file is not an error: defaults are used, and nothing is written until some
            // command saves.
            if (!this.fileSystem.Exists(this.GetActiveSettingsFileName()))
            {
                return new ClientSettings();
            }

            string json = await this.fileSystem.ReadAllTextAsync(this.GetActiveSettingsFileName());
            // Reading uses JsonConvert's default settings, while writing uses
            // JsonSerializerHelper.DefaultSerializer.
            return JsonConvert.DeserializeObject<ClientSettings>(json);
        }

        private async Task SaveCurrentSettings()
        {
            // Persists the shared settings object to the active file and reuses
            // SaveClientSettings' error handling.
            await this.SaveClientSettings(this.GetActiveSettingsFileName(), this.settings);
        }

        private async Task SaveClientSettings(string fileName, ClientSettings settings)
        {
            try
            {
                using (this.Application.Spin())
                {
                    // The settings go through a JObject built with the helper's serializer so its
                    // settings shape the JSON text written to disk.
                    JObject jSettings = JObject.FromObject(settings, JsonSerializerHelper.DefaultSerializer);
                    await this.fileSystem.WriteAllTextAsync(fileName, jSettings.ToString());
                    // The same message is logged for both exports and saves of the active file,
                    // because both go through this method.
                    this.Logger.Info("Export of client settings to file '" + fileName + "' succeeded.", nameof(LocalClientSettingsViewModel));
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and shown but not rethrown, so callers continue as if the
                // write succeeded; UpdateSettings' catch never sees a write failure.
                this.Logger.Error(string.Format("Exporting client settings failed. {0} ", exc), nameof(LocalClientSettingsViewModel));
                _ = await this.Application.DisplayDialog<MessageBoxResult>(new MessageBoxViewModel(exc.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, this.environment, this.localization, this.Logger, this.stringOptions));
            }
        }

        #region Methods Nested *****************************************************************************************

        private async Task UpdateSettings(string fileName)
        {
            try
            {
                using (this.Application.Spin())
                {
                    string json = await this.fileSystem.ReadAllTextAsync(fileName);
                    // The in-memory settings are replaced before saving, so if the save fails the
                    // page keeps the imported values while the active file still holds the old
                    // ones.
                    this.settings = JsonConvert.DeserializeObject<ClientSettings>(json);
                    await this.SaveCurrentSettings();
                }
            }
            catch (Exception exc)
            {
                this.Logger.Error(string.Format("Loading client settings failed. {0} ", exc), nameof(LocalClientSettingsViewModel));
                _ = await this.Application.DisplayDialog<MessageBoxResult>(new MessageBoxViewModel(exc.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, this.environment, this.localization, this.Logger, this.stringOptions));
            }
        }

        #endregion Methods Nested **************************************************************************************

        #endregion Methods *********************************************************************************************

        #region Commands ***********************************************************************************************

        /// <summary>
        /// Each command is created lazily on first access and cached in its backing field, so
        /// bindings always get the same instance.
        /// </summary>
        public SimpleCommand BackCommand => this.backCommand ?? (this.backCommand = new SimpleCommand(async delegate
        {
            await this.Application.ChangePageViewModel<MainViewModel>();
        }));

        public SimpleCommand ImportCommand => this.importCommand ?? (this.importCommand = new SimpleCommand(async delegate
        {
            // With CheckFileExists off, a name that does not exist can be confirmed, and the
            // problem only shows up when UpdateSettings reads it.
            OpenFileDialog dlg = new OpenFileDialog
            {
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = false,
                DefaultExt = ".json",
                FileName = "clientsettings.json",
                Filter = "JSON files (.json)|*.json|All files (*.*)|*.*"
            };
            // ShowDialog returns a nullable bool, and comparing with true treats cancel and null
            // alike as no action.
            if (dlg.ShowDialog() == true)
            {
                await this.UpdateSettings(dlg.FileName);
            }
        }));

        public SimpleCommand ExportCommand => this.exportCommand ?? (this.exportCommand = new SimpleCommand(async delegate
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = false,
                CreatePrompt = false,
                DefaultExt = ".json",
                FileName = "clientsettings.json",
                Filter = "JSON files (.json)|*.json|All files (*.*)|*.*"
            };
            if (dlg.ShowDialog() == true)
            {
                // Exports the in-memory settings, which are the file's contents only once OnShow
                // has loaded them.
                await this.SaveClientSettings(dlg.FileName, this.settings);
            }
        }));

        public SimpleCommand PlugAndPlayDevicesCommand => this.plugAndPlayDevicesCommand ?? (this.plugAndPlayDevicesCommand = new SimpleCommand(async delegate
        {
            // DryIoc builds the dialog from the container, with Parameters.Type supplying its
            // PlugAndPlayDeviceConfig[] constructor argument from the current settings; other
            // parameters are left to the container.
            PlugAndPlayDeviceConfig[] devices = await this.Application.DisplayDialog(
            DryIoc.ContainerTools.New<PlugAndPlayDevicesViewModel>(
                    this.container,
                    DryIoc.Made.Of(
                        (DryIoc.FactoryMethodSelector)null,
                        DryIoc.Parameters.Type<PlugAndPlayDeviceConfig[]>(DryIoc.Parameters.Of, request => this.settings.PlugAndPlayDevices),
                        null,
                        false
                    ),
                    DryIoc.RegistrySharing.CloneButKeepCache
                )
            );
            // A null dialog result leaves both the settings object and the file unchanged.
            if (devices != null)
            {
                try
                {
                    // SaveClientSettings reports its own write errors, so this catch only sees
                    // failures that escape it.
                    using (this.Application.Spin())
                    {
                        this.settings.PlugAndPlayDevices = devices;
                        await this.SaveCurrentSettings();
                    }
                }
                catch (Exception exc)
                {
                    _ = await this.Application.DisplayDialog<MessageBoxResult>(new MessageBoxViewModel(exc.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, this.environment, this.localization, this.Logger, this.stringOptions));
                }
            }
        }));

        /// <summary>
        /// Uses a named method instead of an inline delegate; EditInputDevices follows the same
        /// show, check and save pattern as the plug-and-play command.
        /// </summary>
        public SimpleCommand InputDevicesCommand => this.inputDevicesCommand ?? (this.inputDevicesCommand = new SimpleCommand(this.EditInputDevices));

        private async Task EditInputDevices(object parameter)
        {
            // Two constructor arguments are injected here: the current InputDevices array and this
            // page's ApplicationViewModel, nested as successive Parameters.Type rules.
            DeviceRegistrationConfig[] devices =
                await this.Application.DisplayDialog(
                    ContainerTools.New<InputDevicesViewModel>(
                        this.container,
                        Made.Of(
                            (FactoryMethodSelector)null,
                            Parameters.Type<ApplicationViewModel>(
                                Parameters.Type<DeviceRegistrationConfig[]>(
                                    Parameters.Of,
                                    request => this.settings.InputDevices),
                                request => this.Application),
                            null,
                            false),
                    RegistrySharing.CloneButKeepCache));
            // Null means no result from the dialog, so nothing is saved.
            if (devices == null)
            {
                return;
            }

            try
            {
                using (this.Application.Spin())
                {
                    // The returned array replaces the old one wholesale; entries are not merged.
                    this.settings.InputDevices = devices;
                    await this.SaveCurrentSettings();
                }
            }
            catch (Exception exc)
            {
                MessageBoxViewModel dialog = new MessageBoxViewModel(
                    exc.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, this.environment, this.localization,
                    this.Logger, this.stringOptions);
                await this.Application.DisplayDialog(dialog);
            }
        }

        public SimpleCommand DefaultPrinterCommand => this.defaultPrinterCommand ?? (this.defaultPrinterCommand = new SimpleCommand(async delegate
        {
            RawPrinterInformation[] printers;
            // The spinner only covers collecting printers and is disposed before the selection
            // dialog opens.
            using (this.Application.Spin())
            {
                // Printers are gathered with the auto-logon credentials from the MainViewModel's
                // start settings, so that page view model must be findable here.
                printers = await DefaultPrinterViewModel.GatherPrintersAsync(this.Application.FindPageViewModel<MainViewModel>().StartSettings.AutoLogonCredentials);
            }

            // Three constructor arguments are injected by type: the gathered printers, the current
            // DefaultPrinter name as a string, and the ApplicationViewModel. The lambdas read
            // these values when the dialog is built.
            DefaultPrinterViewModel viewModel = ContainerTools.New<DefaultPrinterViewModel>(this.container, Made.Of((FactoryMethodSelector)null, Parameters.Type<ApplicationViewModel>(Parameters.Type<string>(Parameters.Type<RawPrinterInformation[]>(Parameters.Of, request => printers), request => this.settings.DefaultPrinter), request => this.Application), null, false), RegistrySharing.CloneButKeepCache);
            string name = await this.Application.DisplayDialog(viewModel);
            // A null name skips saving, so the previous default printer stays in place.
            if (name == null)
            {
                return;
            }

            try
            {
                using (this.Application.Spin())
                {
                    this.settings.DefaultPrinter = name;
                    await this.SaveCurrentSettings();
                }
            }
            catch (Exception exc)
            {
                MessageBoxViewModel errorDialog = new MessageBoxViewModel(exc.Message, MessageBoxButtons.Ok, MessageBoxButtons.Ok, this.environment, this.localization, this.Logger, this.stringOptions);
                _ = await this.Application.DisplayDialog<MessageBoxResult>(errorDialog);
            }
        }));

        #endregion Commands ********************************************************************************************

        #region Ui Texts ***********************************************************************************************


        /// <summary>
        /// The UI text properties each return the localized string for their key through the base
        /// GetString, with a null second argument.
        /// </summary>
        public string PlugAndPlayString
        {
            get
            {
                return base.GetString("PlugAndPlay", null);
            }
        }


        public string InputDevicesString
        {
            get
            {
                return base.GetString("InputDevices", null);
            }
        }


        public string DefaultPrinterString
        {
            get
            {
                return base.GetString("DefaultPrinter", null);
            }
        }


        public string ImportString
        {
            get
            {
                return base.GetString("Import", null);
            }
        }

        public string ExportString
        {
            get
            {
                return base.GetString("Export", null);
            }
        }

        public string BackString
        {
            get
            {
                return base.GetString("Back", null);
            }
        }

        public string SettingsString
        {
            get
            {
                return base.GetString("Settings", null);
            }
        }

        public string ImportExportString
        {
            get
            {
                return base.GetString("ImportExport", null);
            }
        }

        public string ImportButtonString
        {
            get
            {
                return base.GetString("ImportButton", null);
            }
        }

        public string ExportButtonString
        {
            get
            {
                return base.GetString("ExportButton", null);
            }
        }

        public string DriverNotLoadedString
        {
            get
            {
                return base.GetString("DriverNotLoaded", null);
            }
        }

        #endregion Ui Texts ********************************************************************************************
    }
}

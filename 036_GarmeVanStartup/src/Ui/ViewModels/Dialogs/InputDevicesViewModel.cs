using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Devices;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;
using DryIoc;
using GarmeVan.Common;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
    /// <summary>
    ///     Provides the InputDevices dialog data
    /// </summary>
    public sealed class InputDevicesViewModel : DialogBaseViewModel<DeviceRegistrationConfig[]>
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InputDevicesViewModel" /> class.
        /// </summary>
        /// <param name="devices">Devices to be displayed</param>
        /// <param name="applicationViewModel">The application viewmodel.</param>
        /// <param name="container">The di container.</param>
        /// <param name="serviceKeyboardDriver">The (optional) service keyboard driver.</param>
        /// <param name="fileSystem">The (optional) file system.</param>
        /// <param name="environment">The (optional) environment.</param>
        /// <param name="localization">The (optional) localization interface.</param>
        /// <param name="logger">The (optional) logger.</param>
        /// <param name="stringOptions">The (optional) <see cref="GetStringOptions" />.</param>
        public InputDevicesViewModel(DeviceRegistrationConfig[] devices, ApplicationViewModel applicationViewModel, IContainer container, IGarmeVanServiceKeyboardDriver serviceKeyboardDriver = null, IFileSystem fileSystem = null, IEnvironment environment = null, ILocalization localization = null, ILogger logger = null, GetStringOptions stringOptions = null)
            : base(null, environment, localization, logger, stringOptions)
        {
            _applicationViewModel = applicationViewModel;
            _container = container;
            _hasGarmeVanDriver = serviceKeyboardDriver?.IsGarmeVanDriverActive ?? false;
            _devices = new ObservableCollection<InputDeviceConfigViewModel>(devices.Select(device => new InputDeviceConfigViewModel(device.Name, device.Type, (EmulatedKeyboardConfig) device.Config, this)));
        }

        #endregion Constructors

        #region Private fields and properties

        /// <summary>
        ///     Local backing field for the AddDeviceCommand
        /// </summary>
        private SimpleCommand _addDeviceCommand;

        /// <summary>
        ///     Local backing field for the ApplicationViewModel
        /// </summary>
        private readonly ApplicationViewModel _applicationViewModel;

        /// <summary>
        ///     Local backing field for the CancelCommand
        /// </summary>
        private SimpleCommand _cancelCommand;

        /// <summary>
        ///     Local backing field for the Devices
        /// </summary>
        private readonly ObservableCollection<InputDeviceConfigViewModel> _devices;

        /// <summary>
        ///     Local backing field for the DI container
        /// </summary>
        private readonly IContainer _container;

        /// <summary>
        ///     Local backing field for the HasGarmeVanDriver
        /// </summary>
        private readonly bool _hasGarmeVanDriver;

        /// <summary>
        ///     Local backing field for the SaveCommand
        /// </summary>
        private SimpleCommand _saveCommand;

        #endregion Private fields and properties

        #region Public properties

        /// <summary>
        ///     Gets the title string.
        /// </summary>
        public override string Title => GetString("Public.IoDevices.InputDevices.Title");

        /// <summary>
        ///     Gets the cancel button string.
        /// </summary>
        public string CancelButtonString => GetString("Public.IoDevices.InputDevices.Cancel");

        /// <summary>
        ///     Gets the save button string.
        /// </summary>
        public string SaveButtonString => GetString("Public.IoDevices.InputDevices.Save");

        /// <summary>
        ///     Gets the add device string.
        /// </summary>
        public string AddDeviceString => GetString("Public.IoDevices.InputDevices.AddDevice");

        /// <summary>
        ///     Gets the devices.
        /// </summary>
        public ObservableCollection<InputDeviceConfigViewModel> Devices => _devices;

        /// <summary>
        ///     Define the visibility for the device grid
        /// </summary>
        public Visibility DevicesVisibility => Devices.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        ///     Define the visibility for the no device information
        /// </summary>
        public Visibility NoDevicesVisibility => Devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        ///     Define the visibility for the content shown when the driver is loaded
        /// </summary>
        public Visibility HasDriverVisibility => _hasGarmeVanDriver ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        ///     Define the visibility for the driver not loaded information
        /// </summary>
        public Visibility HasNoDriverVisibility => !_hasGarmeVanDriver ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        ///     Gets the driver not loaded string.
        /// </summary>
        public string DriverNotLoadedString => GetString("Public.IoDevices.InputDevices.DriverNotLoaded");

        /// <summary>
        ///     Gets the name string.
        /// </summary>
        public string NameString => GetString("Public.IoDevices.InputDevices.Name");

        /// <summary>
        ///     Gets the deviceId string.
        /// </summary>
        public string DeviceIdString => GetString("Public.IoDevices.InputDevices.DeviceId");

        /// <summary>
        ///     Gets the termination char string.
        /// </summary>
        public string TerminationCharString => GetString("Public.IoDevices.InputDevices.TerminationChar");

        /// <summary>
        ///     Gets the delete command string.
        /// </summary>
        public string DeleteString => GetString("Public.IoDevices.InputDevices.Delete");

        /// <summary>
        ///     Gets the add device command.
        /// </summary>
        public SimpleCommand AddDeviceCommand => _addDeviceCommand ?? (_addDeviceCommand = new SimpleCommand(AddDevice));

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        public SimpleCommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new SimpleCommand(_ => CompleteWith(null))); }
        }

        /// <summary>
        ///     Gets the save command.
        /// </summary>
        public SimpleCommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new SimpleCommand(_ => CompleteWith(Devices.Select(x => x.ToDeviceRegistrationConfig()).ToArray()), _ => _hasGarmeVanDriver)); }
        }

        #endregion Public properties

        #region Abstract base class overrides / event handlers

        /// <inheritdoc />
        protected override string GetIconFileName() => nameof(GetIconFileName);

        #endregion Abstract base class overrides / event handlers

        #region Commands

        /// <summary>
        ///     Adds the device asynchronous.
        /// </summary>
        private async Task AddDevice(object o)
        {
            // open the input device dialog
            DeviceRegistrationData deviceRegistrationData = await _applicationViewModel.DisplayDialog(_container.New<NewInputDeviceViewModel>(Parameters.Of.Type(new Func<Request, ApplicationViewModel>(request => _applicationViewModel))));

            if (deviceRegistrationData == null)
            {
                return;
            }

            Devices.Add(new InputDeviceConfigViewModel(deviceRegistrationData.Name, deviceRegistrationData.Type, (EmulatedKeyboardConfig) deviceRegistrationData.Config, this));
            OnPropertyChanged(nameof(DevicesVisibility));
            OnPropertyChanged(nameof(NoDevicesVisibility));
        }

        #endregion Commands

        #region Public methods

        /// <summary>
        ///     Removes the device.
        /// </summary>
        /// <param name="inputDeviceConfigEx">The input device.</param>
        public void RemoveDevice(InputDeviceConfigViewModel inputDeviceConfigEx)
        {
            Devices.Remove(inputDeviceConfigEx);
            OnPropertyChanged(nameof(DevicesVisibility));
            OnPropertyChanged(nameof(NoDevicesVisibility));
        }

        #endregion Public methods
    }

    /// <summary>
    ///     Provides the data of a single input device
    /// </summary>
    public sealed class InputDeviceConfigViewModel
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InputDeviceConfigViewModel" /> class.
        /// </summary>
        /// <param name="name">the name</param>
        /// <param name="type">The type of keyboard</param>
        /// <param name="config">the config</param>
        /// <param name="owner">The owner.</param>
        public InputDeviceConfigViewModel(string name, string type, EmulatedKeyboardConfig config, InputDevicesViewModel owner)
        {
            _viewModel = owner;
            _name = name;
            _type = type;
            _config = config;
        }

        #endregion Constructors

        #region Private fields and properties

        /// <summary>
        ///     Gets the device config.
        /// </summary>
        private readonly EmulatedKeyboardConfig _config;

        /// <summary>
        ///     Local backing field for the DeleteDeviceCommand.
        /// </summary>
        private SimpleCommand _deleteDeviceCommand;

        /// <summary>
        ///     The name of the device
        /// </summary>
        private readonly string _name;

        /// <summary>
        ///     The type of the device.
        /// </summary>
        private readonly string _type;

        /// <summary>
        ///     Local backing field for the InputDevicesViewModel.
        /// </summary>
        private readonly InputDevicesViewModel _viewModel;

        #endregion Private fields and properties

        #region Public properties

        /// <summary>
        ///     Gets the name of the device.
        /// </summary>
        public string Name => _name;

        /// <summary>
        ///     Gets the deviceId.
        /// </summary>
        public uint DeviceId
        {
            get { return _config.DeviceId ?? default; }
            set { _config.DeviceId = value; }
        }

        public int? TerminationChar
        {
            get { return _config.TerminationChar; }
            set { _config.TerminationChar = value; }
        }

        /// <summary>
        ///     Gets the type of the device.
        /// </summary>
        public string Type => _type;

        /// <summary>
        ///     Gets the readable TerminationChar.
        /// </summary>
        public string TerminationCharReadable => TerminationChar == null ? string.Empty : $"{(System.Windows.Forms.Keys) TerminationChar.Value} ({TerminationChar})";

        /// <summary>
        ///     Gets the Delete String.
        /// </summary>
        public string DeleteString => _viewModel.DeleteString;

        /// <summary>
        ///     Gets the device config
        /// </summary>
        public EmulatedKeyboardConfig Config => _config;

        #endregion Public properties

        #region Commands

        /// <summary>
        ///     Deletes the device.
        /// </summary>
        /// <param name="o">The o.</param>
        private void DeleteDevice(object o)
        {
            _viewModel.RemoveDevice(this);
        }

        #endregion Commands

        #region Public methods

        #region Menus

        /// <summary>
        ///     Gets the device registration configuration
        /// </summary>
        public DeviceRegistrationConfig ToDeviceRegistrationConfig()
        {
            return new DeviceRegistrationConfig
                   {
                       Name = Name,
                       Type = Type,
                       Config = Config
                   };
        }

        /// <summary>
        ///     Gets the device registration data
        /// </summary>
        public DeviceRegistrationData ToDeviceRegistrationData()
        {
            return new DeviceRegistrationData
                   {
                       Name = Name,
                       Type = Type,
                       Config = Config
                   };
        }

        #endregion Menus

        /// <summary>
        ///     Gets the command to Delete the selected item
        /// </summary>
        public SimpleCommand DeleteDeviceCommand
        {
            get { return _deleteDeviceCommand ?? (_deleteDeviceCommand = new SimpleCommand(DeleteDevice)); }
        }

        #endregion Public methods
    }
}

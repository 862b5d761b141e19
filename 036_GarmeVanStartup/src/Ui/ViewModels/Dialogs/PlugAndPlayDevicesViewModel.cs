/*
 * Backs a dialog that edits a list of Plug and Play device configurations and hands the chosen
 * array back through CompleteWith. The list starts as the array passed to the constructor. The
 * snapshot command replaces it with the devices currently reported by PlugAndPlayDeviceGetter, and
 * the clear command empties it. Save completes the dialog with whatever Devices holds at that
 * moment, while Cancel completes it with null.
 */
using System.Linq;
using System.Windows;
using GarmeVan.Common.FileSystem;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.PlugAndPlay;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	public sealed class PlugAndPlayDevicesViewModel : DialogBaseViewModel<PlugAndPlayDeviceConfig[]>
	{
		private readonly IFileSystem _fileSystem;

		/// <summary>
		/// The constructor writes this field directly, so the initial array raises no change
		/// notifications; every later change goes through the Devices setter.
		/// </summary>
		private PlugAndPlayDeviceConfig[] _devices;

		private SimpleCommand _cancelCommand;

		private SimpleCommand _createSnapshotCommand;
		private SimpleCommand _clearDevicesCommand;
		private SimpleCommand _saveCommand;

		public PlugAndPlayDevicesViewModel(PlugAndPlayDeviceConfig[] devices, IFileSystem fileSystem = null, IEnvironment environment = null, ILocalization localization = null, ILogger logger = null, GetStringOptions stringOptions = null)
			: base(null, environment, localization, logger, stringOptions)
		{
			this._fileSystem = fileSystem;
			this._devices = devices;
		}

		protected override string GetIconFileName() => "GarmeVan.Startup";

		public PlugAndPlayDeviceConfig[] Devices
		{
			get => this._devices; private set
			{
				// Both visibility properties are computed from Devices.Length, so they must be
				// re-raised here too, or the empty and non-empty panels would keep their old state
				// after a snapshot or clear.
				this._devices = value;
				this.OnPropertyChanged("Devices");
				this.OnPropertyChanged("NoDevicesVisibility");
				this.OnPropertyChanged("DevicesVisibility");
			}
		}

		/// <summary>
		/// Exactly one of the two panels is visible: a length of 0 shows the no-devices panel and
		/// collapses the list, and any other length does the reverse.
		/// </summary>
		public Visibility DevicesVisibility => Devices.Length != 0 ? Visibility.Visible : Visibility.Collapsed;
		public Visibility NoDevicesVisibility => Devices.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
		public override string Title => this.GetString("PnpTitle");

		public string CancelButtonString => this.GetString("PnpCancel");
		public string SaveButtonString => this.GetString("PnpOk");
		public string CreateSnapshotString => this.GetString("CreateSnapshot");
		public string ClearString => this.GetString("PnpClear");

		public string DeviceNameString => this.GetString("PnpName");

		public string NoDevicesString => "";

		/// <summary>
		/// Each command is built on first access and cached in its field, so every later read
		/// returns the same instance.
		/// </summary>
		public SimpleCommand CreateSnapshotCommand => this._createSnapshotCommand ?? (this._createSnapshotCommand = new SimpleCommand(param =>
		{
			var devices = PlugAndPlayDeviceGetter.GetPlugAndPlayDevices();
			// Each device info becomes a new config with ClassGuid converted to a string; the
			// result replaces the whole list rather than merging with it.
			Devices = devices.Select(deviceInfo => new PlugAndPlayDeviceConfig
			{
				Caption = deviceInfo.Caption,
				ClassGuid = deviceInfo.ClassGuid.ToString(),
				DeviceId = deviceInfo.DeviceId,
				HardwareId = deviceInfo.HardwareId,
				IsStorageDevice = deviceInfo.IsStorageDevice,
			}).ToArray();
		}));

		/// <summary>
		/// An empty array is used instead of null so the Length checks in the visibility properties
		/// still work, and a later Save returns an empty list.
		/// </summary>
		public SimpleCommand ClearDevicesCommand => _clearDevicesCommand ?? (_clearDevicesCommand = new SimpleCommand(param => { Devices = System.Array.Empty<PlugAndPlayDeviceConfig>(); }));

		/// <summary>
		/// Cancel completes with null, which lets a caller tell it apart from a Save that returns
		/// an empty array after Clear.
		/// </summary>
		public SimpleCommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new SimpleCommand(param => this.CompleteWith(null)));
		public SimpleCommand SaveCommand => this._saveCommand ?? (this._saveCommand = new SimpleCommand(param => this.CompleteWith(this.Devices)));
	}
}

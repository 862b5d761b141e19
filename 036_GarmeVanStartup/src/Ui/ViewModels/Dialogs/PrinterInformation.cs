/*
 * Holds one row of a default-printer choice: a printer name, whether it may be available to the
 * auto-start user, and whether it is the default. Rows are built from RawPrinterInformation, and
 * each row keeps a reference to the DefaultPrinterViewModel that owns its Printers collection.
 * Through that owner, setting IsDefault to true makes this row the only default among its
 * siblings.
 */
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.UI.Dialogs.Base;
using System.Windows;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	public sealed class PrinterInformation : GarmeVanWindowViewModelBase
	{
		private bool _isDefault;
		private readonly string _name;
		private readonly bool _mayAvailableForAutoStartUser;

		private DefaultPrinterViewModel _owner;

		public PrinterInformation(RawPrinterInformation rawPrinterInformation, bool isDefault, DefaultPrinterViewModel owner, IEnvironment environment = null, ILocalization localization = null, GetStringOptions stringOptions = null) : base(environment, localization, stringOptions)
		{
			this._name = rawPrinterInformation.Name;
			this._mayAvailableForAutoStartUser = rawPrinterInformation.MayAvailableForAutoStartUser;
			this._isDefault = isDefault;
			this._owner = owner;
		}

		public string Name => this._name;

		public bool IsDefault
		{
			get => this._isDefault;
			set
			{
				// Setting false is ignored, so a default can only be cleared by making another
				// printer the default.
				if (!value) return;

				foreach (var printer in _owner.Printers)
				{
					// The loop writes the backing field of every row directly, this row included,
					// so no setter runs again. Rows are compared by reference, which leaves
					// exactly one row marked true.
					printer._isDefault = printer == this;
					printer.OnPropertyChanged("IsDefault");
				}
			}
		}
		public bool MayAvailableForAutoStartUser => this._mayAvailableForAutoStartUser;

		public string PrinterMayNotBeAvailableText => this.GetString("PrinterMayNotBeAvailableText");
		/// <summary>
		/// The warning shows only when the flag is false.
		/// </summary>
		public Visibility PrinterMayNotBeAvailableVisibility => this.MayAvailableForAutoStartUser ? Visibility.Collapsed : Visibility.Visible;
	}

	/// <summary>
	/// An immutable pair of name and flag used as input when building a PrinterInformation.
	/// </summary>
	public sealed class RawPrinterInformation
	{
		private readonly string _name;
		private readonly bool _mayAvailableForAutoStartUser;

		public RawPrinterInformation(string name, bool mayAvailableForAutoStartUser)
		{
			this._name = name;
			this._mayAvailableForAutoStartUser = mayAvailableForAutoStartUser;
		}

		public string Name => this._name;
		public bool MayAvailableForAutoStartUser => this._mayAvailableForAutoStartUser;
	}
}

/*
 * Backs a modal message box dialog. The constructor turns two MessageBoxButtons flag sets into a
 * visibility and a default flag for each of the four buttons, and loads localized captions for
 * them. Each button's command is built on first read and ends the dialog through CompleteWith with
 * the matching MessageBoxResult, which becomes the dialog's result.
 */
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.WPF.ViewModels;
using System.Windows;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	public sealed class MessageBoxViewModel : DialogBaseViewModel<MessageBoxResult>
	{
		private readonly string titleString;

		private SimpleCommand cancelCommand;

		private SimpleCommand noCommand;

		private SimpleCommand okCommand;

		private SimpleCommand yesCommand;

		private readonly Visibility okButtonVisibility;

		private readonly Visibility cancelButtonVisibility;

		private readonly Visibility yesButtonVisibility;

		private readonly Visibility noButtonVisibility;

		private readonly bool isOkButtonDefault;

		private readonly bool isYesButtonDefault;

		private readonly bool isNoButtonDefault;

		private readonly bool isCancelButtonDefault;

		private readonly string message;

		private string okButtonString;

		private string cancelButtonString;

		private string yesButtonString;

		private string noButtonString;

		public Visibility OkButtonVisibility => okButtonVisibility;

		public Visibility CancelButtonVisibility => cancelButtonVisibility;

		public Visibility YesButtonVisibility => yesButtonVisibility;

		public Visibility NoButtonVisibility => noButtonVisibility;

		public bool IsOkButtonDefault => isOkButtonDefault;

		public bool IsYesButtonDefault => isYesButtonDefault;

		public bool IsNoButtonDefault => isNoButtonDefault;

		public bool IsCancelButtonDefault => isCancelButtonDefault;

		/// <summary>
		/// Built on first read and kept in the field, so later reads return the same instance; the
		/// other three commands follow the same pattern.
		/// </summary>
		public SimpleCommand OkCommand => okCommand ?? (okCommand = new SimpleCommand(delegate
																						{
																							CompleteWith(MessageBoxResult.Ok);
																						}));

		public SimpleCommand CancelCommand => cancelCommand ?? (cancelCommand = new SimpleCommand(OnCancelCommand));

		public SimpleCommand YesCommand => yesCommand ?? (yesCommand = new SimpleCommand(delegate
																						{
																							CompleteWith(MessageBoxResult.Yes);
																						}));

		public SimpleCommand NoCommand => noCommand ?? (noCommand = new SimpleCommand(delegate
																						{
																							CompleteWith(MessageBoxResult.No);
																						}));

		/// <summary>
		/// When titleString is null, the title comes from the localized "MessageBoxTitle" entry.
		/// </summary>
		public override string Title => titleString ?? base.GetString("MessageBoxTitle");

		public string Message => message;

		/// <summary>
		/// The constructor sets this to the localized caption, and assigning it afterwards replaces
		/// that caption; the setter only stores the value.
		/// </summary>
		public string OkButtonString
		{
			get
			{
				return okButtonString;
			}
			set
			{
				okButtonString = value;
			}
		}

		public string CancelButtonString
		{
			get
			{
				return cancelButtonString;
			}
			set
			{
				cancelButtonString = value;
			}
		}

		public string YesButtonString
		{
			get
			{
				return yesButtonString;
			}
			set
			{
				yesButtonString = value;
			}
		}

		public string NoButtonString
		{
			get
			{
				return noButtonString;
			}
			set
			{
				noButtonString = value;
			}
		}

		public MessageBoxViewModel(string message, MessageBoxButtons enabledButtons, MessageBoxButtons defaultButton, IEnvironment environment, ILocalization localization, ILogger logger, GetStringOptions stringOptions)
			: base(null, environment, localization, logger, stringOptions)
		{
			var buttons = enabledButtons;
			this.message = message;
			// Each test masks out the named flag, so with enabledButtons = Ok | Cancel, Ok and
			// Cancel are Visible while Yes and No are Collapsed; with no flags set, every button
			// is Collapsed.
			okButtonVisibility = (((buttons & MessageBoxButtons.Ok) == MessageBoxButtons.Ok) ? Visibility.Visible : Visibility.Collapsed);
			cancelButtonVisibility = (((buttons & MessageBoxButtons.Cancel) == MessageBoxButtons.Cancel) ? Visibility.Visible : Visibility.Collapsed);
			yesButtonVisibility = (((buttons & MessageBoxButtons.Yes) == MessageBoxButtons.Yes) ? Visibility.Visible : Visibility.Collapsed);
			noButtonVisibility = (((buttons & MessageBoxButtons.No) == MessageBoxButtons.No) ? Visibility.Visible : Visibility.Collapsed);
			// defaultButton is tested the same way, so zero marks no button as default and a
			// combined value marks every button it contains.
			isOkButtonDefault = (defaultButton & MessageBoxButtons.Ok) == MessageBoxButtons.Ok;
			isYesButtonDefault = (defaultButton & MessageBoxButtons.Yes) == MessageBoxButtons.Yes;
			isNoButtonDefault = (defaultButton & MessageBoxButtons.No) == MessageBoxButtons.No;
			isCancelButtonDefault = (defaultButton & MessageBoxButtons.Cancel) == MessageBoxButtons.Cancel;
			// The captions are looked up by fixed keys and stored through the public setters.
			OkButtonString = GetString("OkButton");
			YesButtonString = GetString("YesButton");
			NoButtonString = GetString("NoButton");
			CancelButtonString = GetString("CancelButton");
		}

		/// <summary>
		/// Cancel completes with MessageBoxResult.Cancel, the same way the other buttons complete
		/// with their own results.
		/// </summary>
		private void OnCancelCommand(object obj)
		{
			CompleteWith(MessageBoxResult.Cancel);
		}
	}
}

/*
 * Builds a confirmation dialog that shows the configured escape key combination and completes with
 * Ok or Cancel. The constructor starts KeyString with a resource default. If the configuration
 * loaded, it places each enabled modifier into the next free slot, in the order Shift, Alt, Ctrl,
 * and then overwrites KeyString with the main key. The slot strings are set only in the
 * constructor, and each slot is collapsed while its string is null.
 */
using System.Windows;
using JetBrains.Annotations;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.WPF.ViewModels;
using VirtualKey = GarmeVan.Common.VirtualKey;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	[UsedImplicitly]
	public sealed class EscapePossibilitiesViewModel : DialogBaseViewModel<MessageBoxResult>
	{
		private SimpleCommand _CancelCommand;

		private SimpleCommand _OkCommand;

		/// <summary>
		/// Strips the "VK_" prefix from the enum name; slots 0 to 2 fill the modifier strings,
		/// while null or any other number writes the main key string.
		/// </summary>
		private void BindKeyToString(VirtualKey key, int? modifierKey)
		{
			var keyString = key.ToString().Replace("VK_", string.Empty);

			if (modifierKey != null)
			{
				switch (modifierKey)
				{
					case 0:
						ModifierKey0String = keyString;
						break;
					case 1:
						ModifierKey1String = keyString;
						break;
					case 2:
						ModifierKey2String = keyString;
						break;
					default:
						KeyString = keyString;
						break;
				}
			}
			else
			{
				KeyString = keyString;
			}
		}

		public EscapePossibilitiesViewModel(string title, SafeConfigLoader safeConfigLoader, IEnvironment environment, ILocalization localization, ILogger logger, GetStringOptions stringOptions) : base(title, environment, localization, logger, stringOptions)
		{
			// Default shown when the configuration could not be loaded.
			KeyString = StringResourceLoader.LookupString(-1407524729);

			if (safeConfigLoader.CouldLoadConfig)
			{
				var garmeVanConfig = (GarmeVanConfig)safeConfigLoader.Config;

				var config = garmeVanConfig.Security.Password.EscapeKey;

				// Post-increment hands out 0, 1 and 2 in turn, so enabled modifiers fill slots
				// without gaps; for example, Alt and Ctrl alone go to slots 0 and 1, leaving slot
				// 2 hidden.
				var modifierKeyCount = 0;

				if (config.Shift)
				{
					BindKeyToString(VirtualKey.VK_SHIFT, modifierKeyCount++);
				}

				if (config.Alt)
				{
					BindKeyToString(VirtualKey.VK_MENU, modifierKeyCount++);
				}

				if (config.Ctrl)
				{
					BindKeyToString(VirtualKey.VK_CONTROL, modifierKeyCount++);
				}

				// Called last, so the configured key replaces the default in KeyString.
				BindKeyToString((VirtualKey)(short)config.VirtualKey, null);
			}
		}

		[PublicAPI]
		public SimpleCommand OkCommand => _OkCommand ?? (_OkCommand = new SimpleCommand(_ => CompleteWith(MessageBoxResult.Ok)));

		[PublicAPI]
		public SimpleCommand CancelCommand => _CancelCommand ?? (_CancelCommand = new SimpleCommand(_ => CompleteWith(MessageBoxResult.Cancel)));
		
		#region PesentationLogic

		public string OkButtonString => GetString("Common_Dialog_OkButton");

		public string CancelButtonString => GetString("Common_Dialog_CancelButton");

		public string ConfirmString => GetString("EscapePossibilitiesViewModel_ConfirmString");

		public string ModifierKey0String { get; private set; }

		public string ModifierKey1String { get; private set; }

		public string ModifierKey2String { get; private set; }

		public string KeyString { get; private set; }

		public string ChangeEscapeKeyCombinationString => GetString("EscapePossibilitiesViewModel_ChangeEscapeKeyCombinationString");

		/// <summary>
		/// Collapsed when no modifier was assigned to this slot, including when the configuration
		/// did not load.
		/// </summary>
		public Visibility ModifierKey0Visibility => ModifierKey0String != null ? Visibility.Visible : Visibility.Collapsed;

		public Visibility ModifierKey1Visibility => ModifierKey1String != null ? Visibility.Visible : Visibility.Collapsed;

		public Visibility ModifierKey2Visibility => ModifierKey2String != null ? Visibility.Visible : Visibility.Collapsed;
		#endregion
	}
}

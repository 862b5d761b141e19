/*
 * Backs a dialog where the user edits two key combinations of three scan codes each, then applies
 * or cancels them. The constructor deep-copies the given combos into a working array with two rows
 * of four slots, which the six KeyNN properties read and write directly. Each setter raises its
 * own change notice, then reruns the duplicate check on both rows. That check adds or removes
 * per-property error entries, raises ErrorsChanged and refreshes ApplyCommand, so Apply is enabled
 * only while no property has an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	[UsedImplicitly]
	public sealed class EmergencyKeyboardDriverKeyComboViewModel : DialogBaseViewModel<KeyCombo[]>, INotifyDataErrorInfo
	{
		private readonly ApplicationViewModel _ApplicationViewModel;

		/// <summary>
		/// Working copy owned by this dialog, holding two combos after construction; ApplyCommand
		/// hands its Keys arrays back as they are.
		/// </summary>
		private readonly KeyCombo[] _ChosenKeys;

		/// <summary>
		/// Every ScanCode value sorted by name and computed once per type; it can hold the same
		/// numeric value more than once when names share it, which Keys filters out.
		/// </summary>
		private static readonly ScanCode[] _AllScanCodes = ((ScanCode[])Enum.GetValues(typeof (ScanCode))).OrderBy(e => e.ToString()).ToArray(); //-V3080

		/// <summary>
		/// Maps a Key property name to its error keys; an entry exists only while that property is
		/// a duplicate, so the entry count drives HasErrors.
		/// </summary>
		private readonly Dictionary<string, ICollection<string>> _ValidationErrors = new Dictionary<string, ICollection<string>>();

		private SimpleCommand _CancelCommand;

		private SimpleCommand _OkCommand;

		public EmergencyKeyboardDriverKeyComboViewModel(KeyCombo[] initialCombo, ApplicationViewModel applicationViewModel, IEnvironment environment, ILocalization localization, ILogger logger)
			: base(null, environment, localization, logger, null)
		{
			_ApplicationViewModel = applicationViewModel;

			// Copies each combo and its Keys array, so edits in the dialog do not write into the
			// caller's arrays.
			_ChosenKeys = initialCombo.Select(kc => new KeyCombo { Keys = kc.Keys.ToArray() }).ToArray();

			// Create an empty key.
			Array.Resize(ref _ChosenKeys, 2);
			// Resize keeps at most two combos and leaves missing ones null; for example, one input
			// combo gives [combo, null], and this loop replaces the null with a new KeyCombo.
			for (var i = 0; i < _ChosenKeys.Length; i++)
				_ChosenKeys[i] = _ChosenKeys[i] ?? new KeyCombo();

			// Create empty scancodes, so they will not be null in the comboboxes.
			Array.Resize(ref _ChosenKeys[0].Keys, 4);
			Array.Resize(ref _ChosenKeys[1].Keys, 4);

			// Resize keeps up to four existing keys, so longer input is cut to four, and slot 3 is
			// then forced to 0; only slots 0 to 2 are bound, so input keys [A,B] become [A,B,0,0].
			_ChosenKeys[0].Keys[3] = 0;
			_ChosenKeys[1].Keys[3] = 0;

			// Validates the copied keys at once, so a conflicting initial combo opens with errors
			// and Apply disabled.
			AssignProperties();
		}

		protected override string GetIconFileName() => StringResourceLoader.LookupString(-1407524118);

		private void AssignProperties()
		{
			CheckForDuplicates(Key00, Key01, Key02, nameof(Key00), nameof(Key01), nameof(Key02));
			CheckForDuplicates(Key10, Key11, Key12, nameof(Key10), nameof(Key11), nameof(Key12));

			// Refreshed after both rows are checked, so CanExecute sees the updated HasErrors.
			ApplyCommand.FireChanged();
		}

		/// <summary>
		/// Drops 0 and, because IndexOf returns the first match, keeps only the first name of each
		/// numeric value; a new array is built on every read.
		/// </summary>
		public ScanCode[] Keys => _AllScanCodes.Where((e, index) =>
			{
				if (e == 0)
				{
					// Isn't existing either, this is just a placeholder, but empty is possible
					return false;
				}

				var i = Array.IndexOf(_AllScanCodes, e);
				return i == index;
			}).ToArray();

		[PublicAPI]
		public ScanCode Key00
		{
			get => _ChosenKeys[0].Keys[0];
			set
			{
				// Writes straight into the working array, then revalidates both rows, so this
				// setter can also raise or clear errors on sibling properties.
				_ChosenKeys[0].Keys[0] = value;
				OnPropertyChanged(nameof(Key00));
				AssignProperties();
			}
		}

		[PublicAPI]
		public ScanCode Key01
		{
			get => _ChosenKeys[0].Keys[1];
			set
			{
				_ChosenKeys[0].Keys[1] = value;
				OnPropertyChanged(nameof(Key01));
				AssignProperties();
			}
		}

		[PublicAPI]
		public ScanCode Key02
		{
			get => _ChosenKeys[0].Keys[2];
			set
			{
				_ChosenKeys[0].Keys[2] = value;
				OnPropertyChanged(nameof(Key02));
				AssignProperties();
			}
		}

		[PublicAPI]
		public ScanCode Key10
		{
			get => _ChosenKeys[1].Keys[0];
			set
			{
				_ChosenKeys[1].Keys[0] = value;
				OnPropertyChanged(nameof(Key10));
				AssignProperties();
			}
		}

		[PublicAPI]
		public ScanCode Key11
		{
			get => _ChosenKeys[1].Keys[1];
			set
			{
				_ChosenKeys[1].Keys[1] = value;
				OnPropertyChanged(nameof(Key11));
				AssignProperties();
			}
		}

		[PublicAPI]
		public ScanCode Key12
		{
			get => _ChosenKeys[1].Keys[2];
			set
			{
				_ChosenKeys[1].Keys[2] = value;
				OnPropertyChanged(nameof(Key12));
				AssignProperties();
			}
		}

		/// <summary>
		/// Created on first use; completes with the working array, padded to four keys per combo,
		/// and is enabled only while HasErrors is false.
		/// </summary>
		[PublicAPI]
		public SimpleCommand ApplyCommand => _OkCommand ?? (_OkCommand = new SimpleCommand(_ => CompleteWith(_ChosenKeys), _ => !HasErrors));

		/// <summary>
		/// Completes with null, so callers can tell a cancel from an applied combo, even an empty
		/// one.
		/// </summary>
		[PublicAPI]
		public SimpleCommand CancelCommand => _CancelCommand ?? (_CancelCommand = new SimpleCommand(_ => CompleteWith(null)));

		#region PesentationLogic

		public override string Title => GetString("EmergencyKeyboardDriverKeyComboViewModel_Title");

		public string KeyCombo0String => GetString("EmergencyKeyboardDriverKeyComboViewModel_KeyCombo0String");

		public string KeyCombo1String => GetString("EmergencyKeyboardDriverKeyComboViewModel_KeyCombo1String");

		public string Description0String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Description0String");

		public string Description1String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Description1String");

		public string Key00String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key00String");

		public string Key01String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key01String");

		public string Key02String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key02String");

		public string Key10String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key10String");

		public string Key11String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key11String");

		public string Key12String => GetString("EmergencyKeyboardDriverKeyComboViewModel_Key12String");

		public string ApplyButtonString => GetString("EmergencyKeyboardDriverKeyComboViewModel_ApplyButtonString");

		public string CancelButtonString => GetString("Common_Dialog_CancelButton");

		#endregion

		#region IDataErrorInfo implementation

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private void OnErrorsChanged([NotNull] string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns null for a null or empty name, because no errors are kept for the whole object,
		/// and null for a property without an entry.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				return null;
			}

			return !_ValidationErrors.ContainsKey(propertyName) ? null : _ValidationErrors[propertyName];
		}

		public bool HasErrors => _ValidationErrors.Count > 0;

		#endregion

		/// <summary>
		/// Flags both keys of every equal pair but ignores 0, so several empty slots are allowed;
		/// for example, A, A, 0 marks the first two keys and clears the third.
		/// </summary>
		private void CheckForDuplicates(ScanCode key1, ScanCode key2, ScanCode key3, string property1, string property2, string property3)
		{
			var isDuplicate1 = false;
			var isDuplicate2 = false;
			var isDuplicate3 = false;

			if (key1 == key2 && key1 != 0)
			{
				isDuplicate1 = isDuplicate2 = true;
			}

			if (key1 == key3 && key1 != 0)
			{
				isDuplicate1 = isDuplicate3 = true;
			}

			if (key2 == key3 && key2 != 0)
			{
				isDuplicate2 = isDuplicate3 = true;
			}

			if (isDuplicate1)
			{
				SetError(property1, new[] { nameof(DataResources.EmergencyKeyboardDriverKeyComboViewModel_Error_Duplicates) });
			}
			else
			{
				UnsetError(property1);
			}

			if (isDuplicate2)
			{
				SetError(property2, new[] { nameof(DataResources.EmergencyKeyboardDriverKeyComboViewModel_Error_Duplicates) });
			}
			else
			{
				UnsetError(property2);
			}

			if (isDuplicate3)
			{
				SetError(property3, new[] { nameof(DataResources.EmergencyKeyboardDriverKeyComboViewModel_Error_Duplicates) });
			}
			else
			{
				UnsetError(property3);
			}
		}

		private void UnsetError(string propertyName)
		{
			if (!_ValidationErrors.ContainsKey(propertyName))
			{
				return;
			}

			_ValidationErrors.Remove(propertyName);
			OnErrorsChanged(propertyName);
		}

		/// <summary>
		/// Keeps an existing entry and raises nothing, so repeated checks of a key that is still
		/// duplicated send no further notices.
		/// </summary>
		private void SetError(string propertyName, ICollection<string> newErrors)
		{
			if (_ValidationErrors.ContainsKey(propertyName))
			{
				return;
			}

			_ValidationErrors[propertyName] = newErrors;
			OnErrorsChanged(propertyName);
		}
	}
}

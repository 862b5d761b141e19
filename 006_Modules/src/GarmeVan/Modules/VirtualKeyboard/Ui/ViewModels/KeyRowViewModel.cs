using GarmeVan.VirtualKeyboard;
using GarmeVan.WPF.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels
{
	/// <summary>
	/// View model for one row of keys
	/// </summary>
	public class KeyRowViewModel : ViewModelBase
	{		
		#region Private members

		private readonly VirtualKeyboardLayout.RowLayout rowLayout;
		private readonly KeySynthesizer keySynthesizer;
		private readonly VirtualKeyboardViewModel owner;
		private readonly KeyViewModel[] keys;
		private readonly int rowIndex;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyRowViewModel"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="rowLayout">Layout definition for the keyboard row.</param>
		/// <param name="keySynthesizer">The keyboard synthesizer instance.</param>
		/// <param name="rowIndex">Index of the row.</param>
		public KeyRowViewModel(VirtualKeyboardViewModel owner, VirtualKeyboardLayout.RowLayout rowLayout, KeySynthesizer keySynthesizer, int rowIndex)
		{
			this.keySynthesizer = keySynthesizer;
			this.rowLayout = rowLayout;

			this.owner = owner;
			owner.PropertyChanged += OnPropertyChanged;
			this.rowIndex = rowIndex;
			this.keys = this.CreateKeyViewModels(rowLayout.Keys);
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (HasPropertyChanged(args, nameof(VirtualKeyboardViewModel.PageIndex))
				||HasPropertyChanged(args, nameof(VirtualKeyboardViewModel.View))
				||HasPropertyChanged(args, nameof(VirtualKeyboardViewModel.Mode)))
			{
				base.OnPropertyChanged(nameof(Visibility));
			}
		}

		/// <summary>
		/// Gets the owner view model
		/// </summary>
		public VirtualKeyboardViewModel Owner => this.owner;

		/// <summary>
		/// Gets the key view models representing the keyboard keys.
		/// </summary>
		public KeyViewModel[] Keys => this.keys;

		/// <summary>
		/// Gets the visibility of this row.
		/// </summary>
		public Visibility Visibility
		{
			get
			{
				if (!this.rowLayout.IsRelevant(this.Owner.View, this.Owner.Mode, this.Owner.PageIndex))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Gets the index of the row.
		/// </summary>
		public int RowIndex => this.rowIndex;

		private KeyViewModel[] CreateKeyViewModels(VirtualKeyboardLayout.KeyLayoutDefinition[] keys)
		{
			return keys.Select(k => new KeyViewModel(this.keySynthesizer, this.Owner, k, this)).ToArray();
		}
	}
}

/*
 * Backs a dialog that returns a TDialogResult with a WPF window unless an override config exists.
 * Subclasses, which the protected constructor requires, call InitializeWpfDialog. It builds the
 * window on the UI thread and wraps it in a presenter typed to the result.
 */
using System;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.UI.Dialogs.Base
{
	public class WpfResultDialog<TDialogResult, TDialogWindow> : ResultDialog<TDialogResult> where TDialogWindow : GarmeVanWindow
	{
		protected WpfResultDialog(IContainer container, IWindows windows, string dialogTypeName, GarmeVanConfig config) : base(dialogTypeName, config)
		{
			this.container = container;
			this.windows = windows;
		}

		/// <summary>
		/// True only when an override config supplies Html.
		/// </summary>
		public override bool IsElectron
		{
			get
			{
				return ((base.DialogOverrideConfig != null) ? base.DialogOverrideConfig.Html : null) != null;
			}
		}

		/// <summary>
		/// This is skipped with an override config, and wpfDialog then stays null.
		/// </summary>
		protected void InitializeWpfDialog()
		{
			if (base.DialogOverrideConfig != null)
			{
				return;
			}
			// The window is created synchronously on the dispatcher thread, as WPF requires.
			this.wpfDialog = System.Windows.Application.Current.Dispatcher.Invoke<TDialogWindow>(new Func<TDialogWindow>(this.OnCreateDialog));
			this.wpfClosedWrapper = new DialogWindowPresenter<TDialogResult>(this, this.wpfDialog, this.windows);
		}

		/// <summary>
		/// This is a virtual hook, and the default resolves a new window from the container.
		/// </summary>
		protected virtual TDialogWindow OnCreateDialog()
		{
			TDialogWindow result = this.container.New<TDialogWindow>(null, RegistrySharing.CloneButKeepCache);
			return result;
		}

		protected readonly IContainer container;

		protected TDialogWindow wpfDialog;

		private DialogWindowPresenter<TDialogResult> wpfClosedWrapper;

		private readonly IWindows windows;
	}
}

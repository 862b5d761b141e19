/*
 * Backs a no-result dialog with a WPF window unless an override config exists. A subclass calls
 * InitializeWpfDialog; the window is then built on the UI thread through the container and wrapped
 * in a presenter.
 */
using System;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.UI.Dialogs.Base
{
	public class WpfNoResultDialog<TDialogWindow> : NoResultDialog where TDialogWindow : GarmeVanWindow
	{
		public WpfNoResultDialog(IContainer container, IWindows windows, string dialogTypeName, GarmeVanConfig config)
        : base(dialogTypeName, config)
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
		/// With an override config this returns at once, and wpfDialog stays null.
		/// </summary>
		protected void InitializeWpfDialog()
		{
			if (base.DialogOverrideConfig != null)
			{
				return;
			}
			// Dispatcher.Invoke runs OnCreateDialog synchronously on the UI thread, because WPF
			// windows must be created there.
			this.wpfDialog = System.Windows.Application.Current.Dispatcher.Invoke<TDialogWindow>(new Func<TDialogWindow>(this.OnCreateDialog));
			this.wpfClosedWrapper = new DialogWindowPresenter<object>(this, this.wpfDialog, this.windows);
		}

		/// <summary>
		/// Override this to build the window another way. The default asks the container for a new
		/// instance.
		/// </summary>
		protected virtual TDialogWindow OnCreateDialog()
		{
			return this.container.New<TDialogWindow>(null, RegistrySharing.CloneButKeepCache);
		}

		protected readonly IContainer container;

		protected TDialogWindow wpfDialog;

		private DialogWindowPresenter<object> wpfClosedWrapper;

        private readonly IWindows windows;
    }
}

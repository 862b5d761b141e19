/*
 * Binds a dialog model to its WPF window in both directions. The dialog's show, hide, activate and
 * close requests are run on the application dispatcher against the window. The window's Loaded and
 * Closed events go back to the dialog: Loaded applies an always-on-top z-order preference, and
 * Closed reports the outcome. All wiring happens in the constructor, so the presenter lives as
 * long as these subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using NativeWin32;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.WPF.Controls;

internal sealed class DialogWindowPresenter<T0>
{
    private readonly DialogBase<T0> dialog;

    private readonly IWindows windows;

    private readonly GarmeVanWindow window;

    public DialogWindowPresenter(DialogBase<T0> dialog, GarmeVanWindow window, IWindows windows)
    {
        this.dialog = dialog;
        this.windows = windows;
        this.window = window;
        this.window.Loaded += OnWindowLoaded;
        this.window.Closed += OnWindowClosed;
        // Dispatcher.Invoke is synchronous, so the dialog's raiser waits until the window is shown
        // and activated.
        dialog.ShouldShow += delegate { Application.Current.Dispatcher.Invoke(ShowWindow); };
        dialog.ShouldClose += OnShouldClose;
        dialog.ShouldActivate += OnShouldActivate;
        dialog.ShouldHide += OnShouldHide;
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // windows may be null; then the Topmost setting is left to WPF alone and no z-order
        // preference is registered.
        if (windows != null && window.Topmost)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            windows.FindByHandle(handle.ToInt64()).SetZOrderPreference(ZOrderPreference.AlwaysOnTop, 0);
        }
    }

    /// <summary>
    /// Turns the window closing into the dialog's close call. No-result dialogs are closed with no
    /// value. Result dialogs get the typed window's Result. Any other pairing throws
    /// NotSupportedException.
    /// </summary>
    private void OnWindowClosed(object sender, EventArgs e)
    {
        if (dialog is INoResultDialog noResultDialog)
        {
            noResultDialog.Close();
            return;
        }

        IDialog<T0> resultDialog = dialog as IDialog<T0>;
        GarmeVanWindow<T0> garmeVanWindow = window as GarmeVanWindow<T0>;
        if (resultDialog != null && garmeVanWindow != null)
        {
            resultDialog.Close(garmeVanWindow.Result);
            return;
        }

        throw new NotSupportedException();
    }

    private void OnShouldHide(IDialog sender)
    {
        Application.Current.Dispatcher.Invoke(HideWindow);
    }

    private void OnShouldActivate(IDialog sender)
    {
        Application.Current.Dispatcher.Invoke(ActivateWindow);
    }

    private void OnShouldClose(IDialog sender)
    {
        Application.Current.Dispatcher.Invoke(CloseWindow);
    }

    private void ActivateWindow()
    {
        window.Activate();
        ((UIElement)window).Focus();
        // Toggling Topmost brings the window to the front and then restores the flag. If it was
        // false, it goes true then back to false. If it was true, it goes false, true, true.
        bool wasTopmost = window.Topmost;
        if (wasTopmost)
        {
            window.Topmost = false;
        }

        window.Topmost = true;
        window.Topmost = wasTopmost;
        // Without an IWindows service, only the WPF activation above is done.
        if (windows != null)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            windows.FindByHandle(handle.ToInt64()).SwitchToWindow();
        }
    }

    private void HideWindow()
    {
        window.Hide();
    }

    private void CloseWindow()
    {
        window.ForceClose();
    }

    private void ShowWindow()
    {
        window.Show();
        // Activating right after Show brings a newly shown window to the foreground, not just
        // makes it visible.
        ActivateWindow();
    }
}

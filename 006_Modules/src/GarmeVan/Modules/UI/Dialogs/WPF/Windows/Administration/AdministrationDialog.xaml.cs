/*
 * A WPF administration window that collects login credentials and then launches maintenance
 * actions and system tools through injected runtime, maintenance, application and window-blocking
 * services. The constructor records the virtual keyboard state, registers view-model callbacks and
 * paste handlers, and starts view-model initialization; the close handler puts the keyboard state
 * back, cancels pending work and clears the clipboard if a paste was seen. An idle timer closes
 * the window 50 seconds after the last reset, and each mouse, key, load or initialization event
 * resets it. A once-a-second focus loop, stopped by a counter shared with the close handler, keeps
 * focus on the active login form's field until login succeeds.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using DryIoc;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Maintenance;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Windows.ZOrder;
using GarmeVan.WPF.Controls;
using Vanara.PInvoke;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration;

public partial class AdministrationDialog : GarmeVanWindow, IComponentConnector
{
    private readonly Contracts.Applications.IApplications _applications;
    private readonly Contracts.Debug.IDebug _debug;
    private readonly Contracts.Environment.IEnvironment _environment;
    private readonly Contracts.Maintenance.IMaintenance _maintenance;
    private readonly IRuntime _runtime;
    private readonly AdministrationViewModel _viewModel;
    private readonly IVirtualKeyboard _virtualKeyboard;
    private readonly IWindows _windows;
    private readonly IWindowBlocker _windowBlocker;
    private readonly IResources _resources;
    /// <summary>
    /// Idle timer, created on the first ResetTimer call; its tick closes the dialog.
    /// </summary>
    private DispatcherTimer _timer;
    /// <summary>
    /// Generation counter for ResetFocus loops: each new loop increments it, and an older loop ends
    /// when its captured id no longer matches. OnClosed increments it so any running loop ends too.
    /// </summary>
    private int _focusLoopId;
    /// <summary>
    /// Set by a paste into any credential box; on close it decides whether the clipboard is
    /// cleared.
    /// </summary>
    private bool _passwordUserInput;
    /// <summary>
    /// Element that had focus when user interaction was turned off, so RestoreFocus can return to
    /// it when interaction is allowed again.
    /// </summary>
    private IInputElement _prevFocusedElement;
    /// <summary>
    /// Virtual keyboard state captured by OnBeforeLogin in the constructor and reapplied by
    /// OnAfterLogin on close.
    /// </summary>
    private bool _prevIsEnabled, _prevIsExpanded;

    public AdministrationDialog(global::DryIoc.IContainer container,
        IVirtualKeyboard virtualKeyboard, IRuntime runtime, Contracts.Maintenance.IMaintenance maintenance,
        Contracts.Debug.IDebug debug, Contracts.Applications.IApplications applications,
        Contracts.Environment.IEnvironment environment, IWindows windows, IWindowBlocker windowBlocker,
        IResources resources)
    {
        _windows = windows;

        _virtualKeyboard = virtualKeyboard;
        _runtime = runtime;
        _maintenance = maintenance;
        _debug = debug;
        _applications = applications;
        _environment = environment;
        _windowBlocker = windowBlocker;
        _resources = resources;

        // Built through the container's New, so the view model gets its own dependencies resolved
        // without being registered as a dependency of this window.
        _viewModel = container.New<AdministrationViewModel>();
        _viewModel.IsCapsLockActive = virtualKeyboard.IsCapsLock;
        // Delegate combination appends ResetTimer to any callback already set, so an existing
        // initialized callback still runs, followed by the timer reset.
        _viewModel.SetInitializedCallback(_viewModel.GetInitializedCallback() + new Action(ResetTimer));
        // The lockout callback gets a window handle. The work runs on this window's dispatcher,
        // where this dialog's handle is read, and the matching window gets a z-order rule naming
        // this dialog as its parent.
        _viewModel.SetLockoutCallback(_viewModel.GetLockoutCallback() + new Action<long>(windowHandle =>
        {
            _ = Dispatcher.InvokeAsync(() =>
            {
                var helper = new WindowInteropHelper(this);
                var window = container.Resolve<IWindows>().FindByHandle(windowHandle);
                // The rule goes on the window's root when there is one, otherwise on the window
                // itself; if no window matches the handle, nothing is changed.
                var root = window?.Root ?? window;

                if (root == null)
                {
                    return;
                }

                root.SetZOrderRule(new ZOrderRule { ParentWindowHwnd = (HWND)helper.Handle });
            });
        }));
        // Subscribed before InitializeAsync starts, so a completion raised during that call is not
        // missed.
        _viewModel.Initialized += OnAfterViewModelInitialized;

        // Not awaited: the constructor goes on while initialization runs, and completion arrives
        // through the Initialized event and the initialized callback.
        _viewModel.InitializeAsync();

        DataContext = _viewModel;

        // Component loading is serialized with any other code that locks the same shared object.
        lock (GlobalWpfLock.SyncRoot)
        {
            InitializeComponent();
        }

        Closed += OnClosed;
        Loaded += On_Loaded;
        IsVisibleChanged += OnIsVisibleChanged;

        // Captured before any handler in this dialog changes the keyboard, so closing restores the
        // state from before the dialog opened.
        OnBeforeLogin();
        // The paste handlers only record that clipboard content entered a user-name or password
        // box; the paste itself proceeds unchanged.
        DataObject.AddPastingHandler(garmeVanPassword, OnPasted);
        DataObject.AddPastingHandler(siteRemotePassword, OnPasted);
        DataObject.AddPastingHandler(localAdminPassword, OnPasted);
        DataObject.AddPastingHandler(siteRemoteUserName, OnPasted);
        DataObject.AddPastingHandler(localAdminUserName, OnPasted);
    }

    private void OnAfterViewModelInitialized()
    {
        // Runs on the dispatcher because ResetFocus touches controls; focus is set only if the
        // dialog is visible when the queued call runs.
        _ = Dispatcher.InvokeAsync(() =>
        {
            if (IsVisible)
            {
                ResetFocus();
            }
        });
    }

    private void OnIsVisibleChanged(object s, DependencyPropertyChangedEventArgs e)
    {
        // Becoming visible starts a new focus loop, which supersedes any older one; hiding does
        // nothing, and a running loop continues until login or close.
        if (IsVisible)
        {
            ResetFocus();
        }
    }

    private void OnPasted(object s, DataObjectPastingEventArgs e)
    {
        _passwordUserInput = true;
    }

    private void On_Loaded(object s, RoutedEventArgs e)
    {
        _viewModel.LogAudit("AdministrationDialog loaded", null);
        ResetTimer();
    }

    private void OnClosed(object s, EventArgs e)
    {
        // Stopping the timer and bumping the focus counter first means no timer tick or focus pass
        // acts on the closing window.
        _viewModel.CancelPendingOperations();
        _timer?.Stop();
        _focusLoopId++;

        _viewModel.LogAudit("AdministrationDialog closed", null);

        OnAfterLogin();

        // Typed input leaves the clipboard alone; only a recorded paste leads to clearing it.
        if (_passwordUserInput)
        {
            _runtime.ClearClipboard();
        }
    }

    private void OnBeforeLogin()
    {
        _prevIsEnabled = _virtualKeyboard.Enabled;
        _prevIsExpanded = _virtualKeyboard.IsExpanded;
    }

    private void OnAfterLogin()
    {
        if (_prevIsExpanded)
        {
            _virtualKeyboard.Expand(false, true);
        }
        else
        {
            _virtualKeyboard.Collapse(false, true);
        }

        // Enabled is restored after the expand or collapse call, matching the values captured in
        // OnBeforeLogin.
        _virtualKeyboard.Enabled = _prevIsEnabled;
    }

    private void Grid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ResetTimer();
    }

    private void Grid_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // When interaction is turned back on before login, the saved element is refocused, but
        // only if nothing or the window itself holds focus. After login the saved element is
        // dropped, and turning interaction off saves the currently focused element.
        if (_viewModel.AllowUserInteraction)
        {
            if (_viewModel.IsLoggedIn)
            {
                _prevFocusedElement = null;

                return;
            }

            if (Keyboard.FocusedElement == null || Keyboard.FocusedElement.Equals(this))
            {
                // Queued on the dispatcher so the refocus happens after the enabled-state change
                // has finished processing.
                _ = Dispatcher.InvokeAsync(RestoreFocus);
            }
        }
        else
        {
            _prevFocusedElement = Keyboard.FocusedElement;
        }
    }

    private void Button_OnClick(object sender, RoutedEventArgs e)
    {
        // Forces the keyboard on and expanded regardless of its earlier state; OnAfterLogin puts
        // the earlier state back on close.
        _virtualKeyboard.Enabled = true;
        _virtualKeyboard.Expand(true, true);
    }

    private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // The SecurePassword of whichever box raised the event is copied into every login view
        // model, not only the active one.
        foreach (var vm in _viewModel.LoginViewModels)
        {
            vm.Password = (sender as PasswordBox).SecurePassword;
        }
    }

    private void SwitchViewModel(BaseLoginViewModel vm)
    {
        // Clearing the view model and all three password boxes first keeps a credential typed for
        // one login form from carrying over to another.
        ResetFields();

        foreach (var baseLoginViewModel in _viewModel.LoginViewModels)
        {
            // Exactly one view model ends up active when vm is in the list; a view model not in
            // the list leaves all of them inactive.
            baseLoginViewModel.IsActive = ReferenceEquals(baseLoginViewModel, vm);
        }

        // Restarts the focus loop so its first pass focuses the field of the newly active form.
        ResetFocus();
    }

    private void SwitchToSiteRemoteLogin(object sender, RoutedEventArgs e)
    {
        SwitchViewModel(_viewModel.SiteRemoteLogin);
    }

    private void SwitchToSiteRemoteRestrictedLogin(object sender, RoutedEventArgs e)
    {
        // Falls back to the plain site-remote login when switching to the Entra ID login is not
        // allowed.
        var vm = _viewModel.CanSwitchToSiteRemoteEntraIdLogin
            ? (BaseLoginViewModel)_viewModel.EntraIdLogin
            : _viewModel.SiteRemoteLogin;
        SwitchViewModel(vm);
    }

    private void SwitchToGarmeVanLogin(object sender, RoutedEventArgs e)
    {
        SwitchViewModel(_viewModel.GarmeVanLogin);
    }

    private void SwitchToLocalAdminLogin(object sender, RoutedEventArgs e)
    {
        SwitchViewModel(_viewModel.LocalAdminLogin);
    }

    private void ResetFields()
    {
        _viewModel.Reset();
        garmeVanPassword.Clear();
        siteRemotePassword.Clear();
        localAdminPassword.Clear();
    }

    /// <summary>
    /// Runs on the UI thread and repeats once a second until login succeeds or a newer loop or
    /// OnClosed changes the counter. The first pass always focuses the active form's field. Later
    /// passes act only while the window is active and the field still holds logical or keyboard
    /// focus, reapplying both when one is missing. For example, if the password box has logical but
    /// not keyboard focus, both calls run again; if the user moved to another control, focus is not
    /// pulled back.
    /// </summary>
    private async void ResetFocus()
    {
        var isFirstRun = true;
        var loopId = ++_focusLoopId;

        while (_viewModel.IsLoggedIn == false && loopId == _focusLoopId)
        {
            if (IsActive || isFirstRun)
            {
                if (_viewModel.GarmeVanLogin.IsActive &&
                    (isFirstRun || garmeVanPassword.IsFocused || garmeVanPassword.IsKeyboardFocused))
                {
                    if (isFirstRun || garmeVanPassword.IsFocused is false ||
                        garmeVanPassword.IsKeyboardFocused is false)
                    {
                        Keyboard.Focus(garmeVanPassword);
                        garmeVanPassword.Focus();
                    }
                }

                else if (_viewModel.SiteRemoteLogin.IsActive &&
                         (isFirstRun || siteRemoteUserName.IsFocused || siteRemoteUserName.IsKeyboardFocused))
                {
                    if (isFirstRun || siteRemoteUserName.IsFocused is false ||
                        siteRemoteUserName.IsKeyboardFocused is false)
                    {
                        Keyboard.Focus(siteRemoteUserName);
                        siteRemoteUserName.Focus();
                    }
                }

                else if (_viewModel.LocalAdminLogin.IsActive &&
                         (isFirstRun || localAdminUserName.IsFocused || localAdminUserName.IsKeyboardFocused))
                {
                    if (isFirstRun || localAdminUserName.IsFocused is false ||
                        localAdminUserName.IsKeyboardFocused is false)
                    {
                        Keyboard.Focus(localAdminUserName);
                        localAdminUserName.Focus();
                    }
                }
            }

            // The exit condition is checked only after this delay, so a loop can run up to one
            // more second after login or close.
            await Task.Delay(1000);

            isFirstRun = false;
        }
    }

    private void ResetTimer()
    {
        // The first call creates the timer; later calls stop and restart it, so the dialog closes
        // 50 seconds after the most recent reset. For example, input at 10 seconds moves the close
        // from 50 to 60 seconds.
        if (_timer == null)
        {
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(50)
            };

            _timer.Tick += (s, e) => { Close(); };
        }
        else
        {
            _timer.Stop();
        }

        _timer.Start();
    }

    private void BtnCapsLock_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsCapsLockActive = _virtualKeyboard.IsCapsLock;
    }

    private void DisableManagement()
    {
        // Called after exit, shutdown, logoff and reboot requests, once the request call has
        // returned.
        _viewModel.IsBlocked = true;
    }

    private void BtnExitGarmeVan_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnExitGarmeVan clicked", null);

        // The exit targets the desktop and removes auto-start; the dialog then marks itself
        // blocked.
        _runtime.Exit(new ExitSettings
        {
            Reason = "Close", Target = ExitTarget.Desktop, Type = ExitType.Normal, RemoveAutoStart = true
        });

        DisableManagement();
    }

    private void BtnShutdown_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShutdown clicked", null);

        _maintenance.ShutdownMachine();

        DisableManagement();
    }

    private void BtnToggleAppDebug_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnToggleAppDebug clicked", null);

        _debug.IsDebugWindowVisible = !_debug.IsDebugWindowVisible;
    }

    private void BtnShowTaskManager_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShowTaskManager clicked", null);

        try
        {
            // Started with the shared elevated config; any exception from creating or starting the
            // process is only written to the audit log.
            var app = _applications.CreateProcessApplication(new CreateProcessStartParameters
            {
                Name = nameof(BtnShowTaskManager_OnClick),
                FilePath = _environment.Expand(@"%SystemRoot%\system32\taskmgr.exe"),
                Arguments = _environment.Expand(@"/7"),
                AutoStart = false,
                UseShellExecute = true
            }, typeof(AdministrationDialog).FullName, _config);

            HandleActivatedApplicationWindows(app);
        }
        catch (Exception ex)
        {
            _viewModel.LogAudit($"BtnShowTaskManager failed: {ex.Message}", null);
        }
    }

    private void BtnShowWindowsSettings_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShowWindowsSettings clicked", null);

        try
        {
            var app = _applications.CreateProcessApplication(new CreateProcessStartParameters
            {
                Name = nameof(BtnShowWindowsSettings_OnClick),
                FilePath = _environment.Expand(@"%SystemRoot%\explorer.exe"),
                Arguments = "shell:::{ED834ED6-4B5A-4bfe-8F11-A626DCB6A921} -Microsoft.Personalization\\pageSystem",
                AutoStart = false,
                UseShellExecute = true
            }, typeof(AdministrationDialog).FullName, _config);

            HandleActivatedApplicationWindows(app);
        }
        catch (Exception ex)
        {
            _viewModel.LogAudit($"BtnShowWindowsSettings failed: {ex.Message}", null);
        }
    }

    private void BtnShowDateTimeSettings_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShowDateTimeSettings clicked", null);

        try
        {
            var app = _applications.CreateProcessApplication(new CreateProcessStartParameters
            {
                Name = nameof(BtnShowDateTimeSettings_OnClick),
                FilePath = _environment.Expand(@"control.exe"),
                Arguments = "timedate.cpl",
                AutoStart = false,
                UseShellExecute = true
            }, typeof(AdministrationDialog).FullName, _config);

            HandleActivatedApplicationWindows(app);
        }
        catch (Exception ex)
        {
            _viewModel.LogAudit($"BtnShowDateTimeSettings failed: {ex.Message}", null);
        }
    }

    private void BtnShowFirewallSettings_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShowFirewallSettings clicked", null);

        try
        {
            var app = _applications.CreateProcessApplication(new CreateProcessStartParameters
            {
                Name = nameof(BtnShowFirewallSettings_OnClick),
                FilePath = _environment.Expand(@"%SystemRoot%\system32\wf.msc"),
                AutoStart = false,
                UseShellExecute = true
            }, typeof(AdministrationDialog).FullName, _config);

            HandleActivatedApplicationWindows(app);
        }
        catch (Exception ex)
        {
            _viewModel.LogAudit($"BtnShowFirewallSettings failed: {ex.Message}", null);
        }
    }

    /// <summary>
    /// Path.GetFullPath turns the configured file path into an absolute path for the module filter.
    /// The allow rule gets the highest possible priority and is added before StartAsync, so the
    /// tool's windows are allowed by the time they appear. It is removed when the application
    /// exits. StartAsync is not awaited.
    /// </summary>
    private void HandleActivatedApplicationWindows(IApplication app)
    {
        var fullPath = Path.GetFullPath(app.Config.WatchdogConfig.Process.FilePath);
        var blockRule = new WindowBlockRule
        {
            BlockConfig = new WindowBlockConfig { WindowHandlingMode = WindowHandlingMode.Allow },
            Filter = new WindowFilter { Module = fullPath },
            Priority = long.MaxValue
        };

        _windowBlocker.AddRule(blockRule);

        app.Exited += (_, _, _) => { _windowBlocker.RemoveRule(blockRule); };

        app.StartAsync();
    }

    /// <summary>
    /// A new config object is built on every access; it asks for the process to run elevated.
    /// </summary>
    private ApplicationConfig _config =>
        new ApplicationConfig
            { WatchdogConfig = new WatchdogConfig { RunAs = new RunAsConfig { Elevated = true } } };

    private void BtnShowApplicationConfigurator_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnShowApplicationConfigurator clicked", null);

        try
        {
            // Passes the logged-in user name and its offline flag to the configurator as
            // additional data.
            var additionalData = new JObject
            {
                ["administrationLoginUsername"] = _viewModel.Rights.UserName,
                ["administrationLoginIsOffline"] = _viewModel.Rights.IsOfflineUser,
            };

            // Started through AutoStart rather than HandleActivatedApplicationWindows, so no allow
            // rule is added for it. The dialog closes only if creating the application did not
            // throw.
            _applications.CreateElectronApplication(new CreateElectronStartParameters
            {
                Name = nameof(BtnShowApplicationConfigurator_OnClick),
                WorkingDirectory = _environment.Expand(@"%RoamingData%/ApplicationConfigurator"),
                AutoStart = true,
                AllowNewInstance = false,
                StartScript = "index.js"
            }, typeof(AdministrationDialog).FullName, new ApplicationConfig
            {
                WatchdogConfig = new WatchdogConfig
                {
                    Process = new ProcessConfig
                    {
                        ReportStandardOut = false,
                        ReportStandardError = false
                    }
                },
                AdditionalData = additionalData
            });

            Close();
        }
        catch (Exception ex)
        {
            _viewModel.LogAudit($"BtnShowApplicationConfigurator failed: {ex.Message}", null);
        }
    }

    private void Window_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The handle is read on the UI thread before Task.Run; the foreground, bring-to-top and
        // activate calls then run on the thread pool, and they run on both show and hide.
        var handle = new WindowInteropHelper(this).Handle.ToInt64();

        _ = Task.Run(() =>
        {
            var window = _windows.FindByHandle(handle);

            if (window == null)
            {
                return;
            }

            window.SetForegroundWindow();
            window.BringToTop();
            window.Activate();
        });
    }

    private void Window_OnMouseMove(object sender, MouseEventArgs e)
    {
        ResetTimer();
    }

    private void Window_OnKeyUp(object sender, KeyEventArgs args)
    {
        // Caps lock state is refreshed on every key release, because the key can change it outside
        // the caps lock button.
        _viewModel.IsCapsLockActive = _virtualKeyboard.IsCapsLock;

        ResetTimer();

        // Escape closes the dialog after the timer reset above.
        if (args.Key == Key.Escape)
        {
            Close();
        }
    }

    private void BtnLogoff_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnLogoff clicked", null);

        // Requests a logoff with false as its flag; BtnLogonGarmeVan makes the same request with
        // true and a different reason text.
        _runtime.LogoffUser(false, "Logoff");

        DisableManagement();
    }

    private void BtnLogonGarmeVan_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnLogonGarmeVan clicked", null);

        _runtime.LogoffUser(true, "Log on as GarmeVan");

        DisableManagement();
    }

    private void BtnReboot_OnClick(object sender, RoutedEventArgs e)
    {
        _viewModel.LogAudit("BtnReboot clicked", null);

        _maintenance.RebootMachine();

        DisableManagement();
    }

    private void RestoreFocus()
    {
        // Focuses the saved element once and returns; when none was saved, nothing happens.
        while (_prevFocusedElement != null)
        {
            _prevFocusedElement.Focus();

            return;
        }
    }
}

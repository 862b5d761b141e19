/*
 * Runs an external screen reader process under a watchdog and connects it to the local virtual
 * keyboard, window manager, magnifier and localization. OnStarting opens a named-pipe message
 * client, gets an IScreenReader proxy and subscribes to its events, and GetWatchdogConfig launches
 * the binary elevated as a child process with bidirectional pinging. Focus events either move the
 * magnifier to the focused element or start a retrying search for a keyboard-focusable element.
 * That search is guarded by a cancellation token source, which any new focus event, keyboard mode
 * change, stop or process exit cancels. syncRoot guards the client, the proxy and that token
 * source.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Accessibility;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using GarmeVan.VirtualKeyboard;
using IVirtualKeyboard = GarmeVan.Modules.Contracts.VirtualKeyboard.IVirtualKeyboard;
using Rectangle = System.Drawing.Rectangle;

#endregion

internal sealed class ScreenReaderBridge : WatchdogHostBase
{
    /// <summary>
    /// Guards replacing and clearing messageClient, screenReader and
    /// continuousFocusCancellationTokenSource; Monitor locks are reentrant, so
    /// CancelPreviousFocusWatcher can lock again when called from inside a held lock.
    /// </summary>
    private readonly object syncRoot;
    private readonly IAccessibility accessibility;
    private readonly IWindows windows;
    private readonly ScreenReaderConfig screenReaderConfig;
    private readonly IVirtualKeyboard virtualKeyboard;
    /// <summary>
    /// Matches elements whose IsKeyboardFocusable is true; a Subtree scope searches for one, and an
    /// Element scope tests a single element.
    /// </summary>
    private readonly Condition controllableElementCondition;

    /// <summary>
    /// Token source of the currently running HandleFocus search, or null when no search is pending.
    /// </summary>
    private CancellationTokenSource continuousFocusCancellationTokenSource;
    private MessageClient messageClient;
    private IScreenReader screenReader;

    public ScreenReaderBridge(ILocalization localization, GarmeVan.Modules.Contracts.Environment.IEnvironment environment, GarmeVan.Modules.Contracts.Logger.ILogger logger,
        GarmeVan.Common.Contracts.Service.IGarmeVanServiceProcesses serviceProcesses, IAccessibility accessibility, IWindows windows, GarmeVanConfig config, IVirtualKeyboard virtualKeyboard)
        : base(localization, environment, logger, serviceProcesses)
    {
        this.syncRoot = new object();
        this.accessibility = accessibility;
        this.windows = windows;
        this.screenReaderConfig = config.Accessibility.ScreenReader;
        this.virtualKeyboard = virtualKeyboard;
        this.controllableElementCondition = ConditionFactory.Instance.Property(PropertyIds.IsKeyboardFocusable, true);
        // Subscribed here rather than in OnStarting, so a mode change can cancel a pending search
        // regardless of the client's state.
        this.virtualKeyboard.ModeChanged += this.OnKeyboardModeChanged;
    }

    protected override void OnStarting()
    {
        lock(syncRoot)
        {
            // OnStarting can run again on a watchdog restart, so any previous client is disposed
            // before a new one replaces it.
            this.messageClient?.Dispose();
            this.messageClient = JsonRPC.Windows.NetPipes.NetPipeClient.MessageClient(GarmeVan.Common.Module.MessageServerNames.ScreenReader, nameof(ScreenReaderBridge));
            this.messageClient.Start(5000);
            this.screenReader = this.messageClient.GetProxy<IScreenReader>();
            // Overload resolution against each event's delegate type decides which of the two
            // OnFocusChanged methods is attached.
            this.screenReader.TranslationRequested += this.HandleTranslationRequest;
            this.screenReader.FocusedElementChanged += this.OnFocusChanged;
            this.screenReader.CurrentElementInvoked += this.OnFocusChanged;
            this.screenReader.WindowHandleChanged += this.HandleFocusOverrideWindowTypesChanged;
        }
    }

    protected override GarmeVan.Configuration.ScreenReaderType GetScreenReaderType()
    {
        return GarmeVan.Configuration.ScreenReaderType.ScreenReaderPinger;
    }

    public override void Dispose()
    {
        lock(syncRoot)
        {
            // The base teardown runs inside the lock before the client is disposed, so no other
            // locked member sees a half-cleared state.
            base.Dispose();

            this.messageClient?.Dispose();
            this.messageClient = null;

            // With the proxy cleared, Controller returns null and HandleFocus stops at its next
            // null check.
            this.screenReader = null;
        }
    }

    protected override WatchdogConfig GetWatchdogConfig()
    {
        var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // The binary is looked up in the directory of the executing assembly, under a name taken
        // from a resolved string.
        var screenReaderBinaryPath = Path.Combine(assemblyLocation, StringResolver.GetString(-1889601636));

        return new WatchdogConfig
        {
            RunAs = new RunAsConfig
            {
                Elevated = true,
                UiAccess = true
            },
            Process = new ProcessConfig
            {
                FilePath = screenReaderBinaryPath,
                StartAsChildProcess = true,
                Arguments = StringResolver.GetString(-1889601539),
            },
            PingBehavior = new PingBehaviorConfig
            {
                Name = GarmeVan.Common.Module.MessageServerNames.ScreenReader,
                PingType = PingType.PingerBidirectional,
                WaitTillPongerIsConnected = true,
            },
            ExitBehavior = new ExitBehaviorConfig
            {
                CustomTerminationAction = processes =>
                {
                    // Termination first asks the proxy for a graceful Shutdown. Only if that call
                    // throws are the processes ended, through ProcessHelpers when it is set and
                    // through Kill otherwise.
                    try
                    {
                        this.screenReader?.Shutdown();
                    }
                    catch
                    {
                        try
                        {
                            foreach(var process in processes)
                            {
                                if(ProcessHelpers != null)
                                {
                                    ProcessHelpers.Terminate.Terminate(process);
                                }
                                else
                                {
                                    process.Kill();
                                }
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                },
                RestartBehavior = new RestartBehaviorConfig
                {
                    AllowRestarts = true
                }
            }
        };
    }

    /// <summary>
    /// Once every watched process has exited, the stale proxy is dropped and any pending focus
    /// search is cancelled so nothing keeps talking to a dead pipe.
    /// </summary>
    protected override void OnAllExited()
    {
        lock(syncRoot)
        {
            this.screenReader = null;
            this.CancelPreviousFocusWatcher();
        }
    }

    private void OnKeyboardModeChanged(KeyboardMode mode)
    {
        // Mode changes cancel the search only when the configuration allows virtual keyboard
        // selection; otherwise a pending search keeps running.
        if(screenReaderConfig.AllowVirtualKeyboardSelection)
        {
            this.CancelPreviousFocusWatcher();
        }
    }

    /// <summary>
    /// Because this is async void, no caller can observe its exceptions, so every failure is caught
    /// and logged here.
    /// </summary>
    private async void OnFocusChanged(UIAutomationElement element, bool wasAlreadyHandledInternally)
    {
        try
        {
            //if we were waiting for the virtual keyboard to be closed after we switched element and we have no focus, then focus current element
            if(!wasAlreadyHandledInternally && virtualKeyboard.Enabled && !await IsElementFocusable(element))
            {
                // Fallback. Sometimes the current focused element will not change after a virtual keyboard is closed and reopened,
                // when another Garmevan window or a dialog window gets focused
                if (!element.Equals(this.screenReader.FocusedElement))
                {
                    this.logger.Verbose(StringResolver.GetString(-1889601676));
                    await element.FocusAsync();
                }

                // Runs after the optional refocus, so the search starts from the element that now
                // holds focus.
                await HandleFocus();
            }
        }
        catch(Exception ex)
        {
            this.logger.Error(ex.ToString());
        }
    }

    /// <summary>
    /// Makes up to ten attempts, 500 ms apart, to find a keyboard-focusable element and make it the
    /// reader's current element. Cancellation makes Task.Delay throw, and the empty catch ends the
    /// search quietly. For example, if the element is found on the third attempt, the search has
    /// waited about one second.
    /// </summary>
    private async Task HandleFocus()
    {
        try
        {
            if(screenReader == null)
            {
                return;
            }

            CancellationTokenSource cancellationTokenSource;
            // Cancelling the old source and installing the new one under a single lock leaves only
            // the newest search live; the local copy keeps its own token even after the field is
            // replaced.
            lock(syncRoot)
            {
                CancelPreviousFocusWatcher();
                continuousFocusCancellationTokenSource = cancellationTokenSource = new CancellationTokenSource();
            }

            UIAutomationElement element = null;
            for(var c = 0; c < 10 && element == null; ++c)
            {
                if(screenReader == null)
                {
                    return;
                }

                // In TouchAndHardware mode no search is made, so all ten attempts just wait and
                // the method ends with nothing set.
                if(virtualKeyboard.Mode != KeyboardMode.TouchAndHardware)
                {
                    // In touchmode, the keyboard needs some time to open fully otherwise the element is not locatable (ghost view is partly displayed)
                    if(!virtualKeyboard.IsExpanded)
                    {
                        virtualKeyboard.Expand(false, true);
                        await Task.Delay(500, cancellationTokenSource.Token);
                        // Decrementing the counter means time spent waiting for the keyboard to
                        // expand does not use up one of the ten search attempts.
                        --c;
                        continue;
                    }

                    element = await screenReader.FindElementByConditionAsync(this.controllableElementCondition, null, TreeScope.Subtree, cancellationTokenSource.Token);
                }

                if(element == null)
                {
                    await Task.Delay(500, cancellationTokenSource.Token);
                }
            }

            if(screenReader != null && element != null)
            {
                // The field still holds this search's token source, so the next
                // CancelPreviousFocusWatcher is what cancels and disposes it.
                this.screenReader.CurrentElement = element;
                cancellationTokenSource = null;
                element = null;
            }
        }
        catch
        {
            // ignored
        }
    }

    private async Task<bool> IsElementFocusable(UIAutomationElement element)
    {
        // An Element scope tests only the given element itself; a null result means it cannot take
        // keyboard focus. No cancellation token is passed.
        return await this.screenReader.FindElementByConditionAsync(controllableElementCondition, element, TreeScope.Element) != null;
    }

    private void CancelPreviousFocusWatcher()
    {
        lock(syncRoot)
        {
            // Cancel old task
            this.continuousFocusCancellationTokenSource?.Cancel();
            // Disposal follows cancellation, and nulling the field makes a repeated call a no-op.
            this.continuousFocusCancellationTokenSource?.Dispose();
            this.continuousFocusCancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Converts by serializing to a JObject and reading it back as TOutput with the shared
    /// serializer; null input yields default(TOutput).
    /// </summary>
    private static TOutput ConvertToOutput<TOutput>(object data)
    {
        if(data == null)
        {
            return default;
        }

        var jToken = JObject.FromObject(data, JsonSerializerHelper.DefaultSerializer);
        var parsedValue = jToken.ToObject<TOutput>(JsonSerializerHelper.DefaultSerializer);

        return parsedValue;
    }

    /// <summary>
    /// Same round trip through a JArray for arrays, but null input yields null rather than an empty
    /// array.
    /// </summary>
    private static TOutput[] ConvertToOutput<TOutput>(Array data)
    {
        if(data == null)
        {
            return null;
        }

        var jToken = JArray.FromObject(data, JsonSerializerHelper.DefaultSerializer);
        var parsedValue = jToken.ToObject<TOutput[]>(JsonSerializerHelper.DefaultSerializer);

        return parsedValue;
    }

    /// <summary>
    /// Starting calls the proxy directly, while stopping first cancels any pending focus search and
    /// tolerates a missing proxy.
    /// </summary>
    protected override void ApplyWatchdogState(bool isActive)
    {
        if(isActive)
        {
            this.screenReader.Start();
        }
        else
        {
            this.CancelPreviousFocusWatcher();
            this.screenReader?.Stop();
        }
    }

    private void HandleFocusOverrideWindowTypesChanged(long handle, WindowType windowType)
    {
        // A zero handle names no window, so nothing is reordered.
        if(handle == 0)
        {
            return;
        }

        var window = this.windows.FindByHandle(handle);
        if (window == null)
        {
            return;
        }

        int zOrder;
        // Ranks just below int.MaxValue give the order keyboard (MaxValue-2) over dialog
        // (MaxValue-3) over narrator (MaxValue-4) over any other type (MaxValue-5); a dialog
        // therefore gets 2147483644.
        switch (windowType)
        {
            case WindowType.Dialog:
                zOrder = int.MaxValue-3;
                break;
            case WindowType.VirtualKeyboard:
                zOrder = int.MaxValue-2;
                break;
            case WindowType.ScreenReaderNarrator:
                zOrder = int.MaxValue-4;
                break;
            default:
                zOrder = int.MaxValue-5;
                break;
        }

        window.SetZOrderPreference(ZOrderPreference.Top, zOrder);
    }

    private void HandleTranslationRequest(IAsyncTranslationRequestEventArgs eventArgs)
    {
        // The lookup key is a resolved prefix followed by the requested StringId, and the
        // localized text is sent back through Respond.
        eventArgs.Respond(this.localization.GetString(StringResolver.GetString(-1889601576) + eventArgs.StringId));
    }

    /// <summary>
    /// With useValue set, the source is unboxed as int and cast to TTo, so it maps by numeric value
    /// and needs int-backed enums. Otherwise it maps by member name through Enum.Parse, which
    /// throws if TTo has no member with that name.
    /// </summary>
    private TTo ConvertSpeechManipulatorEnum<TFrom, TTo>(TFrom source, bool useValue)
    {
        if(useValue)
        {
            return (TTo) (object) (int) (object) source;
        }

        return (TTo) Enum.Parse(typeof(TTo), source.ToString());
    }

    private void OnFocusChanged(UIAutomationElement element)
    {
        // Any pending focus search is cancelled first, even when the element is null or the
        // magnifier is off.
        this.CancelPreviousFocusWatcher();

        if (element == null)
        {
            return;
        }

        if (!this.accessibility.Magnification.Enabled || !this.screenReaderConfig.MoveMagnifierWithFocus)
        {
            return;
        }

        // The bounding rectangle is fetched asynchronously, and the continuation runs whether the
        // query succeeds, faults or is cancelled.
        element.GetCurrentPropertyValuesAsync(new[] { PropertyIds.BoundingRectangle })
            .ContinueWith(this.OnGetBoundingRectangleCompleted);
    }

    private void OnGetBoundingRectangleCompleted(Task<Dictionary<PropertyIds, ValueQueryResult>> task)
    {
        // The continuation is attached without options, so it has to screen out cancelled and
        // faulted tasks itself.
        if(!task.IsCompleted || task.IsCanceled || task.IsFaulted)
        {
            return;
        }

        // Checked again because magnification may have been switched off while the property query
        // was running.
        if(!this.accessibility.Magnification.Enabled)
        {
            return;
        }

        var valueQueryResult = task.Result[PropertyIds.BoundingRectangle];
        if(!valueQueryResult.HasValue)
        {
            return;
        }

        var boundingRectangle = ParseRectangle((string) valueQueryResult.Value);
        if(boundingRectangle.IsEmpty)
        {
            return;
        }

        // The magnifier is moved to the element's top-left corner, not to its centre.
        this.accessibility.Magnification.FireMousePositionChanged(boundingRectangle.Left, boundingRectangle.Top);
    }

    /// <summary>
    /// Expects "x,y,width,height"; for example, "10, 20, 300, 40" gives Rectangle(10, 20, 300, 40).
    /// Fewer than four parts throw IndexOutOfRangeException, and non-integers make int.Parse throw.
    /// </summary>
    private static Rectangle ParseRectangle(string source)
    {
        string[] parts = source.Split(',');
        int x = int.Parse(parts[0].Trim());
        int y = int.Parse(parts[1].Trim());
        int width = int.Parse(parts[2].Trim());
        int height = int.Parse(parts[3].Trim());

        return new Rectangle(x, y, width, height);
    }

    public IScreenReader Controller
    {
        get
        {
            // Every read asks the watchdog to start, then returns whatever proxy is currently set,
            // which is null if none has been obtained yet.
            this.StartWatchdog();
            return screenReader;
        }
    }

    protected override void OnLanguageChanged(string cultureName)
    {
        lock(syncRoot)
        {
            if(this.screenReader == null)
            {
                return;
            }

            // GetCultureInfo throws for an unknown culture name, and that exception escapes this
            // method.
            var newCulture = CultureInfo.GetCultureInfo(cultureName);
            this.screenReader.DefaultCulture = newCulture;

            // We also need to set the ForceCultureOverride, as otherwise Windows will determine the language
            // based on the user language profile
            if(this.screenReaderConfig.ForceUseGarmeVanLanguage)
            {
                this.screenReader.ForceCultureOverride = newCulture;
            }

            // Cached string table entries are cleared so that later lookups load text in the new
            // culture.
            this.screenReader.ClearCachedStringTableStrings();
        }
    }
}

/*
 * Applies ordered rules to windows reported by an IWindows source. The constructor subscribes to
 * the chosen window events and can start a recheck timer. Every trigger goes through HandleWindow,
 * which waits out any delays and then queues work on a dispatcher. There, a per-window state map
 * lets only one handling pass run per window at a time and collapses repeat triggers into one
 * extra pass. The first matching rule goes to the subclass's HandleAsync. One lock guards the rule
 * list, the state map and the dispatcher reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Windows;

namespace GarmeVan.Modules.Windows.WindowHandler;

/// <summary>
/// List.Sort is called with the default comparer, so TRule must be comparable, or sorting throws
/// once rules need sorting.
/// </summary>
public abstract class WindowHandlerBase<TRule> : IWindowHandler<TRule>, IDisposable where TRule : IWindowRule
{
    private readonly IWindows _windows;
    /// <summary>
    /// Not readonly because Dispose sets it to null; HandleWindow checks for null under the lock,
    /// so events arriving after disposal queue nothing.
    /// </summary>
    private SharedDispatcher _dispatcher;

    /// <summary>
    /// A key is present only while a window is being handled; an absent key means the window is
    /// idle.
    /// </summary>
    private readonly Dictionary<IWindow, WindowHandlerState> _windowStates = new();
    private readonly List<TRule> _rules = new();
    private readonly object _lock = new();
    private bool _enabled;
    /// <summary>
    /// Set on each add and cleared by the next matching lookup, so a batch of additions costs a
    /// single sort.
    /// </summary>
    private bool _rulesNeedSorting;
    private float _checkAfterCreationDelayInSeconds;
    /// <summary>
    /// Waited before every handling, on top of the creation delay for newly created windows.
    /// </summary>
    private readonly TimeSpan? _delayBeforeHandling;
    private readonly System.Threading.Timer _recheckTimer;

    protected WindowHandlerBase(IWindows windows,
                                WindowHandlerTrigger windowHandlerTrigger = WindowHandlerTrigger.All,
                                TimeSpan? delayBeforeHandling = null,
                                TimeSpan? recheckInterval = null)
    {
        var name = GetType().Name;
        _dispatcher = SharedDispatchers.GetSharedDispatcher(name, name, false);
        _windows = windows;
        _delayBeforeHandling = delayBeforeHandling;

        // Each trigger flag that is set subscribes one handler; unset flags leave that event
        // alone.
        if ((windowHandlerTrigger & WindowHandlerTrigger.Creation) == WindowHandlerTrigger.Creation)
        {
            _windows.Created += OnWindowCreated;
        }

        if ((windowHandlerTrigger & WindowHandlerTrigger.Visibility) == WindowHandlerTrigger.Visibility)
        {
            _windows.Showed += OnWindowShowed;
        }

        if ((windowHandlerTrigger & WindowHandlerTrigger.PositionAndSize) == WindowHandlerTrigger.PositionAndSize)
        {
            _windows.MovedOrResized += OnWindowMovedOrResized;
        }

        if ((windowHandlerTrigger & WindowHandlerTrigger.Application) == WindowHandlerTrigger.Application)
        {
            _windows.ApplicationChanged += OnWindowApplicationChanged;
        }

        if ((windowHandlerTrigger & WindowHandlerTrigger.Tag) == WindowHandlerTrigger.Tag)
        {
            _windows.TagChanged += OnWindowTagChanged;
        }

        if ((windowHandlerTrigger & WindowHandlerTrigger.Title) == WindowHandlerTrigger.Title)
        {
            _windows.TitleChanged += OnWindowTitleChanged;
        }

        // Needs both the flag and an interval; the timer fires after one interval, then
        // repeatedly, and rescans only while enabled.
        if ((windowHandlerTrigger & WindowHandlerTrigger.Interval) == WindowHandlerTrigger.Interval && recheckInterval != null)
        {
            _recheckTimer = new System.Threading.Timer(_ => { if (_enabled) AsyncCheckAllWindows(); }, null, recheckInterval.Value, recheckInterval.Value);
        }
    }

    public float CheckAfterCreationDelayInSeconds
    {
        get => _checkAfterCreationDelayInSeconds;
        set => _checkAfterCreationDelayInSeconds = value;
    }

    protected abstract Task HandleAsync(IWindow window, TRule rule);

    #region IDisposable Members

    public virtual void Dispose()
    {
        // Disabling first makes pending HandleWindow and dispatcher calls return at their Enabled
        // checks.
        Enabled = false;
        _recheckTimer?.Dispose();

        _windows.Created -= OnWindowCreated;
        _windows.Showed -= OnWindowShowed;
        _windows.MovedOrResized -= OnWindowMovedOrResized;
        _windows.ApplicationChanged -= OnWindowApplicationChanged;
        _windows.TagChanged -= OnWindowTagChanged;
        _windows.TitleChanged -= OnWindowTitleChanged;

        // Taken under the lock so it can't interleave with HandleWindow's null check and queueing.
        lock (_lock)
        {
            _dispatcher.Dispose();
            _dispatcher = null!;
        }
    }

    #endregion

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Only a real change rescans; when switching off, AsyncCheckAllWindows returns
            // immediately.
            if (_enabled == value)
            {
                return;
            }

            _enabled = value;

            AsyncCheckAllWindows();
        }
    }

    public TRule[] Rules
    {
        get
        {
            lock (_lock)
            {
                // A copy made under the lock lets callers enumerate without holding it; the order
                // is whatever the list currently has.
                return _rules.Select(_ => _).ToArray();
            }
        }
    }

    public void AddRule(TRule rule)
    {
        lock (_lock)
        {
            // The virtual hook runs inside the lock, so overrides must not block on other threads
            // that take it.
            OnAddRule(rule);

            AsyncCheckAllWindows();
        }
    }

    public void AddRules(TRule[] newRules)
    {
        lock (_lock)
        {
            foreach (TRule rule in newRules)
            {
                OnAddRule(rule);

                AsyncCheckAllWindows();
            }
        }
    }

    public void RemoveRule(TRule ruleToRemove)
    {
        lock (_lock)
        {
            // Matches with Equals, so an equal but distinct instance removes the stored rule.
            var rule = _rules.FirstOrDefault(_ => Equals(_, ruleToRemove));
            if (rule == null)
            {
                return;
            }

            OnRemoveRule(rule);
        }
    }

    public void ClearRules()
    {
        lock (_lock)
        {
            // Snapshot needed because OnRemoveRule mutates the list while it is iterated.
            foreach (var rule in _rules.ToArray())
            {
                OnRemoveRule(rule);
            }
        }
    }

    public TRule[] GetMatchingRules(IWindow window)
    {
        lock (_lock)
        {
            CheckRulePrioritySorting();
            return _rules.Where(_ => IsWindowMatching(_, window)).ToArray();
        }
    }

    public TRule? GetMatchingRule(IWindow window)
    {
        lock (_lock)
        {
            CheckRulePrioritySorting();
            // Returns the first rule in sorted order whose filter matches, or default when none
            // matches.
            return _rules.FirstOrDefault(_ => IsWindowMatching(_, window));
        }
    }

    private bool IsWindowMatching(TRule rule, IWindow window)
    {
        return rule.Filter.IsMatching(window, ChildWindowEnumerator.Instance);
    }

    private void CheckRulePrioritySorting()
    {
        if (!_rulesNeedSorting)
        {
            return;
        }

        _rules.Sort();
        _rulesNeedSorting = false;
    }

    // No delay
    private void OnWindowMovedOrResized(IWindow window)
    {
        HandleWindow(window, null);
    }

    private void OnWindowShowed(IWindow window)
    {
        HandleWindow(window, null);
    }

    private void OnWindowCreated(IWindow window)
    {
        // Only creation adds this delay; for example, 0.5 seconds here plus a 1 second
        // delayBeforeHandling means waiting 1.5 seconds.
        HandleWindow(window, TimeSpan.FromSeconds(CheckAfterCreationDelayInSeconds));
    }

    private void OnWindowApplicationChanged(IWindow window, IApplication application)
    {
        HandleWindow(window, null);
    }

    private void OnWindowTitleChanged(IWindow window)
    {
        HandleWindow(window, null);
    }

    private void OnWindowTagChanged(IWindow window, string tag)
    {
        HandleWindow(window, null);
    }

    /// <summary>
    /// Callers don't await the returned task, so event handlers return at once while the delays
    /// run.
    /// </summary>
    private async Task HandleWindow(IWindow window, TimeSpan? delay)
    {
        if (_delayBeforeHandling != null)
        {
            await Task.Delay(_delayBeforeHandling.Value);
        }

        if (delay != null)
        {
            await Task.Delay(delay.Value);
        }

        // Checked again after the delays, since the window may have been destroyed or the handler
        // disabled meanwhile.
        if (Enabled && IsWindowUsable(window))
        {
            // Module path resolution is awaited outside the lock and before queueing, so the
            // dispatcher work sees it resolved.
            if (window is Window moduleWindow)
            {
                await moduleWindow.ResolveModulePathAsync().ConfigureAwait(false);
            }

            lock (_lock)
            {
                _dispatcher?.InvokeAsync(() => HandleWindowOnDispatcher(window), nameof(HandleWindow), nameof(HandleWindow), nameof(GetType), 228);
            }
        }
    }

    private void HandleWindowOnDispatcher(IWindow window)
    {
        if (!Enabled)
        {
            return;
        }

        if (!IsWindowUsable(window))
        {
            return;
        }

        lock (_lock)
        {
            // For example, trigger A marks IsHandling, trigger B switches to RequestedRehandling,
            // and trigger C leaves it there, so any number of triggers during one pass yield one
            // extra pass.
            if (_windowStates.TryGetValue(window, out var state))
            {
                if (state == WindowHandlerState.IsHandling)
                {
                    // It's already handled right now, request rehandling after this is done
                    _windowStates[window] = WindowHandlerState.RequestedRehandling;
                }

                return;
            }
            else
            {
                _windowStates.Add(window, WindowHandlerState.IsHandling);
            }
        }

        // Runs outside the lock; the continuation runs whether the task succeeded or faulted, so
        // the state entry is always cleared.
        HandleMatchingRuleAsync(window).ContinueWith(_ =>
        {
            lock (_lock)
            {
                if (!_windowStates.TryGetValue(window, out var state))
                {
                    return;
                }

                _windowStates.Remove(window);
                if (state == WindowHandlerState.RequestedRehandling)
                {
                    // Rehandling goes through the full HandleWindow path again, including
                    // delayBeforeHandling but not the creation delay.
                    HandleWindow(window, null);
                }
            }
        });
    }

    private async Task HandleMatchingRuleAsync(IWindow window)
    {
        // The break makes the body run at most once; it acts as a null check on the first matching
        // rule.
        for (TRule rule = GetMatchingRule(window); rule != null;)
        {
            if (rule.UseOnlyOnce)
            {
                // We have to remove it early, else HandleWindow would conflict
                RemoveRule(rule);
            }

            // The handler runs outside the lock, so rule changes can happen while it is awaiting.
            await HandleAsync(window, rule);

            break;
        }
    }

    protected void AsyncCheckAllWindows()
    {
        if (!Enabled)
        {
            return;
        }

        // The scan itself runs on the dispatcher; each window then queues its own handling through
        // HandleWindow.
        _dispatcher.InvokeAsync(CheckAllWindows, nameof(AsyncCheckAllWindows), nameof(AsyncCheckAllWindows), nameof(GetType), 285);
    }

    /// <summary>
    ///     Checks that the window isn't destroyed. The window may not be visible yet.
    /// </summary>
    protected virtual bool IsWindowUsable(IWindow window)
    {
        return !window.IsDestroyed;
    }

    /// <summary>
    /// Removal needs no re-sort, since taking items out of a sorted list keeps the remaining items
    /// in order.
    /// </summary>
    protected virtual void OnAddRule(TRule rule)
    {
        _rules.Add(rule);
        _rulesNeedSorting = true;
    }

    protected virtual void OnRemoveRule(TRule rule)
    {
        _rules.Remove(rule);
    }

    private void CheckAllWindows()
    {
        // Each call is fire-and-forget, so the scan finishes before any window is actually
        // handled.
        foreach (IWindow window in _windows.All)
        {
            HandleWindow(window, null);
        }
    }

    /// <summary>
    /// IsHandling means a pass is running; RequestedRehandling means one more pass is due when it
    /// ends.
    /// </summary>
    private enum WindowHandlerState
    {
        IsHandling = 0,
        RequestedRehandling = 1,
    }
}

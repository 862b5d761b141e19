/*
 * Reports the focused UI Automation element to subscribers through FocusChanged, posted on a given
 * SynchronizationContext. Start runs a background MTA thread that reports once, registers a
 * focus-changed handler, then polls once a second until Stop sets the exit event. The handler, the
 * polling and TriggerManualUpdate all lead to ReportCurrentFocusedElement. It raises the event
 * only when the element differs from the last one reported, unless forced. Stop must finish before
 * Start can launch a new thread.
 */
using System;
using System.Threading;
using GarmeVan.UIAutomation.Events;
using static GarmeVan.UIAutomation.EventHandler.UIAutomationFocusChangedEventHandler;

namespace GarmeVan.UIAutomation;

public class FocusDetector : IDisposable
{
    private readonly UIAutomation automation;
    private Thread? thread;
    private ManualResetEvent? exitEvent;
    private UIAutomationElement? lastFocusedElement;
    private readonly SynchronizationContext eventSynchronizationContext;
    private UIAutomationCacheRequest? cacheRequest;

    private readonly object startStopSyncRoot = new object();

    public event FocusChangedEventHandler? FocusChanged;

    /// <summary>
    /// Guards cacheRequest and lastFocusedElement. Start and Stop are serialised separately by
    /// startStopSyncRoot.
    /// </summary>
    private readonly object syncRoot = new object();

    public FocusDetector(UIAutomation automation, SynchronizationContext eventSynchronizationContext)
    {
        this.automation = automation;
        this.eventSynchronizationContext = eventSynchronizationContext ?? throw new ArgumentNullException(nameof(eventSynchronizationContext));
    }

    public UIAutomationCacheRequest? CacheRequest
    {
        get
        {
            lock (syncRoot)
            {
                return cacheRequest;
            }
        }
        set
        {
            lock (syncRoot)
            {
                cacheRequest = value;
            }
        }
    }

    public void Start()
    {
        lock (startStopSyncRoot)
        {
            // While a thread is running, another Start does nothing until Stop clears the field.
            if (thread != null)
            {
                return;
            }

            exitEvent = new ManualResetEvent(false);
            thread = new Thread(ThreadProc);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }
    }

    private void ThreadProc()
    {
        ReportCurrentFocusedElement();

        // The cache request is read once, at this point. A later change reaches polling and manual
        // updates but not this registered handler, which is removed when the using block ends.
        using (automation.AddFocusChangedEventHandler(
            OnFocusChanged,
            CacheRequest,
            eventSynchronizationContext))
        {
            // Wakes every 1000 ms to poll, so a missed event is caught within about a second.
            // Returns as soon as exitEvent is set.
            while (!exitEvent!.WaitOne(1000))
            {
                    ReportCurrentFocusedElement();
            }
        }
    }

    public void TriggerManualUpdate(bool force = true)
    {
        ReportCurrentFocusedElement(force);
    }

    void OnFocusChanged(UIAutomationElement focusedElement)
    {
        ReportCurrentFocusedElement();
    }

    private void ReportCurrentFocusedElement(bool force = false)
    {
        UIAutomationElement? currentFocusedElement;

        try
        {
            currentFocusedElement = automation.GetFocusedElement(CacheRequest);
        }
        catch(Exception)
        {
            // On failure the last element is reused, so the check below sees no change and no
            // event fires unless forced.
            currentFocusedElement = lastFocusedElement;
        }

        lock (syncRoot)
        {
            // Uses static object.Equals, so two nulls also count as unchanged.
            if (!force && Equals(currentFocusedElement, lastFocusedElement))
            {
                return;
            }

            lastFocusedElement = currentFocusedElement;
        }

        // The handler is copied so the posted callback uses the subscribers present now, even if
        // they change before it runs.
        var focusChanged = FocusChanged;
        if (focusChanged != null) eventSynchronizationContext.Post(_ => focusChanged(currentFocusedElement, force), null);
    }

    public void Stop()
    {
        lock (startStopSyncRoot)
        {
            // Join waits for ThreadProc to leave its loop and drop the handler registration before
            // the event is disposed. Calling Stop without Start does nothing.
            exitEvent?.Set();
            thread?.Join();
            thread = null;
            exitEvent?.Dispose();
            exitEvent = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }
}

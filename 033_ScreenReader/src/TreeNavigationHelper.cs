/*
 * Holds two helpers. FindElementRequest is an event request that carries a search's start element,
 * current element, direction and target, and is completed with the element found. TranslationCache
 * memoizes asynchronous translations per string ID. It stores the pending task under a lock so
 * concurrent callers for one ID share a single fetch, and it drops entries whose result is null so
 * they are fetched again. A fetch raises TranslationRequested and awaits the handler's response.
 */
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal sealed class FindElementRequest : DefaultableEventRequest<FindElementResponse>, IAsyncFindElementEventRequestArgs
{
    public UIAutomationElement StartElement { get; }
    public UIAutomationElement Element { get; }
    public SearchDirection SearchDirection { get; }

    public string SearchTarget { get; }

    internal FindElementRequest(UIAutomationElement startElement, UIAutomationElement element, SearchDirection searchDirection, string searchTarget, JsonRPC.IRPCCancellationTokenSource ct) : base(ct)
    {
        StartElement = startElement;
        Element = element;
        SearchDirection = searchDirection;
        SearchTarget = searchTarget;
    }

    /// <summary>
    /// Copies everything but the element from an existing request and shares its cancellation
    /// source, continuing the same search from a new element.
    /// </summary>
    internal FindElementRequest(UIAutomationElement element, FindElementRequest request)
        : this(request.StartElement, element, request.SearchDirection, request.SearchTarget, request.CancellationTokenSource)
    {
    }

    public void Resolve(UIAutomationElement element)
    {
        Complete(new FindElementResponse(element));
    }

    /// <summary>
    /// Completes the request with the caller's element. If the caller throws, including on
    /// cancellation, it completes with null instead of leaving the request pending.
    /// </summary>
    public async System.Threading.Tasks.Task Use(Func<IAsyncFindElementEventRequestArgs, System.Threading.Tasks.Task<UIAutomationElement>> caller)
    {
        try
        {
            Resolve(await caller(this));
        }
        catch
        {
            Resolve(null);
        }
    }
}

internal sealed class TranslationCache
{
    /// <summary>
    /// Values are tasks rather than strings, so a fetch still in progress is shared by later
    /// callers.
    /// </summary>
    private readonly Dictionary<string, System.Threading.Tasks.Task<string>> _translatedStrings = new Dictionary<string, System.Threading.Tasks.Task<string>>();

    public event AsyncTranslationRequestEvent TranslationRequested;

    private readonly object _translatedStringsLock = new object();

    public void Clear()
    {
        lock (_translatedStringsLock)
            _translatedStrings.Clear();
    }

    public TranslationCache()
    {

    }

    public async System.Threading.Tasks.Task<string> GetStringAsync(string stringId, System.Threading.CancellationToken cancellationToken = default)
    {
        System.Threading.Tasks.Task<string> task;
        lock (_translatedStringsLock)
        {
            // Check and insert happen under one lock, so two callers cannot start two fetches for
            // one ID. The shared fetch uses the first caller's token, so cancelling it yields null
            // for every caller waiting on that task.
            if (!_translatedStrings.TryGetValue(stringId, out task))
                _translatedStrings[stringId] = task = FetchStringAsync(stringId, cancellationToken);
        }
        string result = null;
        try
        {
            result = await task;
        }
        finally
        {
            // Result is still null here after an exception, a cancellation, a missing handler or a
            // null translation. The entry is then evicted so a later call retries.
            if (result == null)
            {
                lock (_translatedStringsLock)
                {
                    // Removes the entry only if it is still this task; a newer fetch stored after
                    // Clear is left alone.
                    if (_translatedStrings.TryGetValue(stringId, out var current) && current == task)
                        _translatedStrings.Remove(stringId);
                }
            }
        }
        return result;
    }

    private async System.Threading.Tasks.Task<string> FetchStringAsync(string stringId, System.Threading.CancellationToken cancellationToken)
    {
        // With no subscriber there is nothing to ask, and the null result is evicted by
        // GetStringAsync.
        if (TranslationRequested is null)
            return null;
        // The RPC source wraps the caller's token and is disposed once the response arrives or
        // fails.
        using (var source = new JsonRPC.RPCCancellationTokenSource(cancellationToken))
        {
            try
            {
                var request = new TranslationRequest(stringId, source);
                TranslationRequested(request);
                return (await request.GetTask())?.Translation;
            }
            catch (OperationCanceledException)
            {
                // Cancellation becomes a null result; other exceptions propagate to
                // GetStringAsync's awaiters.
                return null;
            }
        }
    }
}

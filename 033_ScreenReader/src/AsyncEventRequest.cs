/*
 * Base for requests that are answered later, backed by a TaskCompletionSource. Answerers call
 * Complete, and waiters await GetTask. The task is canceled instead if the RPC token fires or all
 * connections drop. Every outcome uses a Try* call, so whichever comes first wins and later ones
 * are no-ops.
 */
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.ScreenReader.Events;

abstract class AsyncEventRequest<T> : RPCLifeTimeAwareInstance, IAsyncEventRequestArgs
{
    readonly CancellationToken                 cancellationToken;
    readonly IRPCCancellationTokenSource       cancellationTokenSource;
    readonly TaskCompletionSource<T>           completionSource = new TaskCompletionSource<T>();

    protected AsyncEventRequest(IRPCCancellationTokenSource cancellationTokenSource)
    {
        this.cancellationTokenSource = cancellationTokenSource;
        this.cancellationToken       = cancellationTokenSource.Token;
        // Must follow the token assignment above, or it would register on a default token that
        // never cancels. If the token is already canceled, Register runs OnCanceled at once.
        CancellationToken.Register(OnCanceled);
    }

    public CancellationToken                   CancellationToken       => cancellationToken;
    public IRPCCancellationTokenSource         CancellationTokenSource => cancellationTokenSource;

    public event ConnectionDependentResourceFreedEventHandler ResourceFreed;

    internal void                              Complete(T result)      => completionSource.TrySetResult(result);
    internal Task<T>                           GetTask()               => completionSource.Task;

    /// <summary>
    /// Cancels first, then raises ResourceFreed, so listeners see a finished task when they drop
    /// the request.
    /// </summary>
    public virtual void OnAllConnectionsLost()
    {
        completionSource.TrySetCanceled();
        ResourceFreed?.Invoke(this);
    }

    void OnCanceled()
        => completionSource.TrySetCanceled();
}

/*
 * An event request whose caller can settle it without real data: UseDefault completes it with
 * default(T), which is null because T is constrained to a reference type.
 */
using System;
using JsonRPC;
using GarmeVan.ScreenReader.Events;

internal abstract class DefaultableEventRequest<T> : AsyncEventRequest<T>, IAsyncEventRequestWithUseDefaultArgs, IAsyncEventRequestArgs, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable, IConnectionDependentResource where T : class
{
	protected DefaultableEventRequest(IRPCCancellationTokenSource cancellationTokenSource) : base(cancellationTokenSource)
	{
	}

	public void UseDefault()
	{
		Complete(default(T));
	}
}

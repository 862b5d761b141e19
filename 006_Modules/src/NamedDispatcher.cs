/*
 * Owns a dispatcher that the factory creates under the given name, and exposes it with a
 * synchronization context that posts work to it; disposing shuts the dispatcher down.
 */
using System;
using System.Threading;
using System.Windows.Threading;

internal sealed class NamedDispatcher : IDisposable
{
	private readonly Dispatcher dispatcher;

	private readonly SynchronizationContext synchronizationContext;

	public NamedDispatcher(string name)
	{
		dispatcher = DispatcherFactory.CreateDispatcher(name, false);
		synchronizationContext = new DispatcherSynchronizationContext(dispatcher);
	}

	public SynchronizationContext SynchronizationContext
	{
		get
		{
			return synchronizationContext;
		}
	}

	public Dispatcher Dispatcher
	{
		get
		{
			return dispatcher;
		}
	}

	public void Dispose()
	{
		dispatcher?.InvokeShutdown();
	}
}

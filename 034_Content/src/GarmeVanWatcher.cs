/*
 * Tracks whether at least one JSON-RPC client has reported ready by counting the ready clients.
 * OnGarmeVanReady subscribes to the current connection's Disconnected event and increments the
 * count; the first client sets the running flag, logs and raises StateChanged. When disconnects
 * bring the count back to zero, the flag is cleared, the content service is reset and StateChanged
 * is raised again.
 */
using System;
using System.Threading;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Logger;

/// <summary>
/// Überwacht den GarmeVan-Status.
/// </summary>
internal sealed class GarmeVanWatcher : IGarmeVanWatcher
{
	private readonly ContentServiceEndpoint _contentService;
	private readonly ILogger _logger;
	/// <summary>
	/// Changes only when the client count moves between 0 and 1.
	/// </summary>
	private bool _isGarmeVanRunning;
	private EventHandler<EventArgs> _stateChanged;
	/// <summary>
	/// Number of ready calls that have not yet been matched by a disconnect.
	/// </summary>
	private int _garmevanClientAmount;

	public GarmeVanWatcher(ContentServiceEndpoint contentService, ILogger logger)
	{
		_contentService = contentService;
		_logger = logger;
	}

	public bool IsGarmeVanRunning
	{
		get {return _isGarmeVanRunning;}
		private set {_isGarmeVanRunning = value;}
	}

	public event EventHandler<EventArgs> StateChanged
	{
		// Lock-free add that retries until CompareExchange swaps in the combined delegate.
		add
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _stateChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> combinedValue = (EventHandler<EventArgs>) Delegate.Combine(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _stateChanged, combinedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}

		remove
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _stateChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> removedValue = (EventHandler<EventArgs>) Delegate.Remove(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _stateChanged, removedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}
	}

	public void OnGarmeVanReady()
	{
		// The handler is subscribed on every call, so a connection that reports ready twice is
		// decremented twice on disconnect.
		JsonRPC.ClientConnection.Current.Disconnected += OnJsonRpcClientDisconnected;
		// A count going from 0 to 1 raises the event; going from 1 to 2 does nothing.
		if (Interlocked.Increment(ref _garmevanClientAmount) == 1)
		{
			IsGarmeVanRunning = true;
			_logger.Info(EmbeddedStrings.Lookup(-1726076237), EmbeddedStrings.Lookup(-1726074829));
			_stateChanged?.Invoke(this, new EventArgs());
		}
	}

	private void OnJsonRpcClientDisconnected(JsonRPC.ClientConnection connection)
	{
		// A count going from 2 to 1 does nothing; going from 1 to 0 resets the service and raises
		// the event.
		if (Interlocked.Decrement(ref _garmevanClientAmount) == 0)
		{
			IsGarmeVanRunning = false;
			_logger.Info(EmbeddedStrings.Lookup(-1726076224), EmbeddedStrings.Lookup(-1726074829));
			// The reset runs before StateChanged, so listeners already see the reset service.
			_contentService.Reset();
			_stateChanged?.Invoke(this, new EventArgs());
		}
	}
}

/*
 * Wraps a BootstrapService and a ContentService behind the IContentService contract. It re-raises
 * their events from this object and keeps a user-active flag of its own. The constructor
 * subscribes to the bootstrap's StateChanged and to the content service's ConfigurationChanged and
 * ContentUpdated, and each handler forwards to a private delegate field. Those fields back the
 * public events, which add and remove subscribers with compare-and-swap loops. State and
 * ConfigurationNames read through to the wrapped services on every call. SetIsUserActive and Reset
 * log and raise ActiveStateChanged only when the flag actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Logger;

internal sealed class ContentServiceEndpoint : IContentService
{
	private readonly BootstrapService _bootstrapService;
	private readonly ILogger _logger;
	private readonly ContentService _contentService;
	private readonly object _isUserActiveChangedSyncRoot = new object();
	private bool _isUserActive;

	/// <summary>
	/// Backing delegates for the four public events. Each is null while no handler is attached,
	/// which is why every raise uses ?.Invoke.
	/// </summary>
	private EventHandler<EventArgs> _stateChanged;
	private ContentConfigurationChangedEventHandler _configurationChanged;
	private ContentUpdatedEventHandler _contentUpdated;
	private EventHandler<EventArgs> _isUserActiveChanged;

	public ContentServiceEndpoint(ILogger logger, BootstrapService bootstrapService, ContentService contentService)
	{
		_logger = logger;
		_bootstrapService = bootstrapService;
		_contentService = contentService;
		_bootstrapService.StateChanged += OnStateChanged;
		// The lambda reads _configurationChanged when the event fires, not when it is subscribed,
		// so handlers attached after construction are still reached.
		_contentService.ConfigurationChanged += fileName => _configurationChanged?.Invoke(fileName);
		_contentService.ContentUpdated += _OnContentUpdated;
	}

	public bool IsUserActive
	{
		get { return _isUserActive; }

		private set { _isUserActive = value; }
	}

	/// <summary>
	/// Reads the bootstrap's value on each access; StateChanged reports changes to this same value.
	/// </summary>
	public ContentServiceState State => _bootstrapService.State;

	public event EventHandler<EventArgs> StateChanged
	{
		#region StateChanged's Event-Awaiting
		// Lock-free add: take a snapshot and build the combined delegate from it. CompareExchange
		// installs that delegate only if the field still equals the snapshot; otherwise the value
		// it returns becomes the next snapshot and the loop retries. Because delegates are
		// immutable, a raise already holding the old list is unaffected.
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

		// Same retry loop built on Delegate.Remove. Removing a handler that is not attached yields
		// an equal list, and removing the last handler leaves the field null.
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
		#endregion
	}

	/// <summary>
	/// Builds a new array of the dictionary's keys on each call, in the dictionary's enumeration
	/// order.
	/// </summary>
	public string[] ConfigurationNames => _contentService.Configurations.Keys.ToArray();

	public event ContentConfigurationChangedEventHandler ConfigurationChanged
	{
		#region ConfigurationChanged Event-Awaiting
		add
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			ContentConfigurationChangedEventHandler originalValue = _configurationChanged;
			ContentConfigurationChangedEventHandler newValue;
			do
			{
				newValue = originalValue;
				ContentConfigurationChangedEventHandler combinedValue = (ContentConfigurationChangedEventHandler) Delegate.Combine(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _configurationChanged, combinedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}

		remove
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			ContentConfigurationChangedEventHandler originalValue = _configurationChanged;
			ContentConfigurationChangedEventHandler newValue;
			do
			{
				newValue = originalValue;
				ContentConfigurationChangedEventHandler removedValue = (ContentConfigurationChangedEventHandler) Delegate.Remove(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _configurationChanged, removedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}
		#endregion
	}

	public event ContentUpdatedEventHandler ContentUpdated
	{
		#region ContentUpdated Event-Awaiting
		add
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			ContentUpdatedEventHandler originalValue = _contentUpdated;
			ContentUpdatedEventHandler newValue;
			do
			{
				newValue = originalValue;
				ContentUpdatedEventHandler combinedValue = (ContentUpdatedEventHandler) Delegate.Combine(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _contentUpdated, combinedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}

		remove
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			ContentUpdatedEventHandler originalValue = _contentUpdated;
			ContentUpdatedEventHandler newValue;
			do
			{
				newValue = originalValue;
				ContentUpdatedEventHandler removedValue = (ContentUpdatedEventHandler) Delegate.Remove(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _contentUpdated, removedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}
		#endregion
	}

	public void SetIsUserActive(bool value)
	{
		// Returning early means listeners and the log only see real transitions. For example,
		// calling SetIsUserActive(true) twice logs once and raises once.
		if (value == IsUserActive)
		{
			return;
		}

		IsUserActive = value;
		// The message text depends on value. The second argument is the same lookup that Reset
		// uses for its log call.
		_logger.Info(EmbeddedStrings.Lookup(-1726074438) + (value ? EmbeddedStrings.Lookup(-1726074464) : EmbeddedStrings.Lookup(-1726074443)), EmbeddedStrings.Lookup(-1726074829));
		// Raised after the flag is stored, so handlers that read IsUserActive see the new value.
		_isUserActiveChanged?.Invoke(this, EventArgs.Empty);
	}

	public ContentProjectConfiguration GetConfigurationByName(string name)
	{
		// An unknown name gives null instead of an exception, so callers must check the result.
		return _contentService.Configurations.TryGetValue(name, out var configuration) 
			? configuration 
			: null;
	}

	/// <summary>
	/// Backed by _isUserActiveChanged and raised only from SetIsUserActive and Reset.
	/// </summary>
	public event EventHandler<EventArgs> ActiveStateChanged
	{
		add
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _isUserActiveChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> combinedValue = (EventHandler<EventArgs>) Delegate.Combine(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _isUserActiveChanged, combinedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}

		remove
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _isUserActiveChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> removedValue = (EventHandler<EventArgs>) Delegate.Remove(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _isUserActiveChanged, removedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}
	}

	private void _OnContentUpdated(ConfigurationResult[] updates, bool hasRootChanged)
	{
		// Passes both arguments on unchanged to subscribers of ContentUpdated.
		_contentUpdated?.Invoke(updates, hasRootChanged);
	}

	private void OnStateChanged(object sender, EventArgs e)
	{
		// Replaces the bootstrap's sender with this endpoint and sends EventArgs.Empty in place of
		// the incoming args.
		_stateChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Only moves the flag from true to false; when it is already false, nothing is logged or
	/// raised. This matches SetIsUserActive(false) except for the log text.
	/// </summary>
	public void Reset()
	{
		if (IsUserActive)
		{
			IsUserActive = false;
			_logger.Info(EmbeddedStrings.Lookup(-1726074403), EmbeddedStrings.Lookup(-1726074829));
			_isUserActiveChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

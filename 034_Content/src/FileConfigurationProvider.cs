/*
 * Builds the content settings by merging a local JSON package file with registration data fetched
 * from the client registration service, then refetches that data once a minute on a timer. Start
 * reads the file, fetches the registration data while blocking, computes the settings and only
 * then starts the timer; each timer tick refetches and recomputes under the same lock.
 * DetermineConfiguration replaces the cached settings and raises ConfigurationChanged only when
 * the newly computed value differs. Stop and Dispose first bump the cancellation counters and
 * cancel any fetch in flight, then tear the timer down under the fetch lock.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Content;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.SiteRemote;

internal sealed class FileConfigurationProvider : IConfigurationProvider, IDisposable
{
	/// <summary>
	/// Last computed settings; it stays null until settings have been computed with file settings
	/// present.
	/// </summary>
	private ContentSettings _configurationCache;
	/// <summary>
	/// Latest registration data; a failed timer fetch keeps the previous value here.
	/// </summary>
	private RegistrationData _remoteSettings;
	/// <summary>
	/// Set to null by Stop, which makes CalculateAppSettings return null.
	/// </summary>
	private PackageConfig _fileSettings;

	private readonly ILogger _logger;
	private readonly IGarmeVanServiceSecureData _garmeVanServiceSecureData;
	private readonly IClientRegistrationService _clientRegistrationService;
	private readonly JsonSerializer _jsonService;

	/// <summary>
	/// Held by Start, Stop, Dispose and each timer tick, so file reads, fetches and timer teardown
	/// never overlap.
	/// </summary>
	private readonly object _fetchConfigurationSyncRoot = new object();
	/// <summary>
	/// Guards _cancellationTokenSource and the counter increments in BeforeStopping against the
	/// check-then-publish step in GetRegistrationData.
	/// </summary>
	private readonly object _cancellationTokenSourceSyncRoot = new object();
	private readonly string _configFilePathLocal;

	/// <summary>
	/// Number of Stop or Dispose calls now running; any nonzero value counts as cancellation.
	/// </summary>
	private int _stoppingTaskAmount;
	/// <summary>
	/// IsCancellationRequested treats any difference between this value and
	/// _doFetchingJobDependentlyMachine as cancellation.
	/// </summary>
	private int _fetchConfigWorking;

	/// <summary>
	/// Incremented by each BeforeStopping so fetches that began before the stop see themselves
	/// cancelled.
	/// </summary>
	private int _doFetchingJobDependentlyMachine;
	/// <summary>
	/// Source of the fetch now in flight, or null; BeforeStopping takes it out and cancels it.
	/// </summary>
	private CancellationTokenSource _cancellationTokenSource;
	/// <summary>
	/// Cleared before the timer is disposed, so a tick that is already queued returns without
	/// fetching.
	/// </summary>
	private bool _isFetchingJobInitialized;
	private System.Timers.Timer _fetchingJobTimer;
	private EventHandler<EventArgs> _configurationChanged;

	/// <summary>
	/// Ensures the directory and file exist, writing default settings when the file is missing, so
	/// GetFileSettings finds a file to read.
	/// </summary>
	internal FileConfigurationProvider(JsonSerializer jsonService, ILogger logger, IGarmeVanServiceSecureData garmeVanServiceSecureData, IClientRegistrationService clientRegistrationService, string configFilePathLocal)
	{
		_logger = logger;
		_jsonService = jsonService;
		_garmeVanServiceSecureData = garmeVanServiceSecureData;
		_clientRegistrationService = clientRegistrationService;
		_configFilePathLocal = configFilePathLocal;

		Directory.CreateDirectory(Path.GetDirectoryName(configFilePathLocal));
		if (!File.Exists(configFilePathLocal))
		{
			WriteStandardSettings();
		}
	}

	/// <summary>
	/// Null until Start has computed settings.
	/// </summary>
	public IConfiguration Configuration => _configurationCache;

	public event EventHandler<EventArgs> ConfigurationChanged
	{
		// Adds the handler without a lock: if another thread swapped the delegate between the read
		// and CompareExchange, the returned value differs and the loop retries on that newer
		// delegate.
		add
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _configurationChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> combinedValue = (EventHandler<EventArgs>) Delegate.Combine(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _configurationChanged, combinedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}

		// Same retry loop as add, using Delegate.Remove instead.
		remove
		{
			#pragma warning disable 0420 // suppresses "A reference to a volatile field will not be treated as volatile"; Interlocked.CompareExchange is a valid reference
			EventHandler<EventArgs> originalValue = _configurationChanged;
			EventHandler<EventArgs> newValue;
			do
			{
				newValue = originalValue;
				EventHandler<EventArgs> removedValue = (EventHandler<EventArgs>) Delegate.Remove(newValue, value);
				originalValue = Interlocked.CompareExchange(ref _configurationChanged, removedValue, newValue);
			}
			while (originalValue != newValue);
			#pragma warning restore 0420
		}
	}

	private void DoFetchRemoteSettings(object sender, ElapsedEventArgs e)
	{
		// TryEnter skips this tick when Start, Stop or another tick holds the lock, instead of
		// queueing behind it.
		if (!Monitor.TryEnter(_fetchConfigurationSyncRoot))
		{
			return;
		}

		try
		{
			// Drops ticks that arrive after the timer was disposed or replaced.
			if (!_isFetchingJobInitialized || sender != _fetchingJobTimer)
			{
				return; // Timer was stopped
			}

			// Passing false keeps the previous registration data when a fetch fails for a reason
			// other than cancellation.
			_remoteSettings = GetRegistrationData(false);
			// A stop that arrives during the fetch leaves the settings unchanged.
			ThrowIfJobCanceled();
			DetermineConfiguration();
		}
		catch (OperationCanceledException) when (IsCancellationRequested())
		{
			// Job canceled
		}
		finally
		{
			Monitor.Exit(_fetchConfigurationSyncRoot);
		}
	}


	public void Start()
	{
		// The fetch blocks while this lock is held; a concurrent Stop cancels it from
		// BeforeStopping, outside the lock, and Start then returns without creating the timer.
		lock (_fetchConfigurationSyncRoot)
		{
			_fileSettings = GetFileSettings();
			try
			{
				// A failed fetch yields null here, so the settings are built without credentials.
				_remoteSettings = DoFetchRegistrationData();
			}
			catch (OperationCanceledException) when (IsCancellationRequested())
			{
				return;
			}
			DetermineConfiguration();

			// One minute is 60000 ms; the timer repeats by default and raises Elapsed on
			// thread-pool threads.
			_fetchingJobTimer = new System.Timers.Timer(FetchingJobInterval.TotalMilliseconds);
			_fetchingJobTimer.Elapsed += DoFetchRemoteSettings;
			_isFetchingJobInitialized = true;
			_fetchingJobTimer.Start();
		}
	}

	/// <summary>How often the registration data is fetched again.</summary>
	private static readonly TimeSpan FetchingJobInterval = TimeSpan.FromMinutes(1);

	public void Stop()
	{
		// Runs before taking the lock so that it can cancel a fetch that Start or a tick is
		// holding the lock for.
		BeforeStopping();
		try
		{
			lock (_fetchConfigurationSyncRoot)
			{
				DisposeFetchingJobTimer();

				_fileSettings = null;
				_remoteSettings = null;

				// With the file settings null, CalculateAppSettings returns null, so the old cache
				// stays and no event is raised.
				DetermineConfiguration();
			}
		}
		finally
		{
			Interlocked.Decrement(ref _stoppingTaskAmount);
		}
	}

	/// <summary>
	/// Callers hold _fetchConfigurationSyncRoot, which keeps this from racing with a tick.
	/// </summary>
	private void DisposeFetchingJobTimer()
	{
		// Prevent further timer callbacks
		_isFetchingJobInitialized = false;

		// Dispose timer
		_fetchingJobTimer?.Dispose();
		_fetchingJobTimer = null;
	}

	private void DetermineConfiguration()
	{
		ContentSettings newConfigurationCache = CalculateAppSettings();
		if (newConfigurationCache != null)
		{
			// The cache is replaced only when ContentSettings.Equals reports a difference, so
			// identical refetches raise no event.
			if (_configurationCache == null || !newConfigurationCache.Equals(_configurationCache))
			{
				// Set new configurationCache
				_configurationCache = newConfigurationCache;

				// notify listeners, that our settings have changed
				_configurationChanged?.Invoke(this, new EventArgs());
			}
		}
	}

	private bool IsCancellationRequested()
	{
		// True while a stop is running, or once a stop has moved the counter away from
		// _fetchConfigWorking.
		return _fetchConfigWorking != Volatile.Read(ref _doFetchingJobDependentlyMachine) || Volatile.Read(ref _stoppingTaskAmount) != 0;
	}

	private void ThrowIfJobCanceled()
	{
		if (IsCancellationRequested())
		{
			throw new OperationCanceledException(EmbeddedStrings.Lookup(-1726074205));
		}
	}

	///<summary>
	///Before stopping all pending jobs are canceled.
	///</summary>
	private void BeforeStopping()
	{
		CancellationTokenSource localCancellationTokenSource;
		// Incrementing under the lock that GetRegistrationData uses to publish its source means a
		// fetch either sees the stop and throws, or has already published a source that is
		// cancelled below.
		lock (_cancellationTokenSourceSyncRoot)
		{
			// We set this flag first to share this flag with pending tasks.
			Interlocked.Increment(ref _stoppingTaskAmount);

			// Invalidates pending tasks
			Interlocked.Increment(ref _doFetchingJobDependentlyMachine);

			localCancellationTokenSource = _cancellationTokenSource;
			_cancellationTokenSource = null;
		}

		// Cancel pending jobs
		try
		{
			// Cancel runs outside the lock; exceptions thrown by callbacks registered on the token
			// surface as AggregateException.
			localCancellationTokenSource?.Cancel();
		}
		catch (AggregateException exc)
		{
			// For us this is a normal behavior
			ServiceDiagnostics.Failure(EmbeddedStrings.Lookup(-1726074120), exc);
		}
		finally
		{
			localCancellationTokenSource?.Dispose();
		}
	}

	///<summary>
	///Gets the registration data from the remote server. Job is cancelable.
	///</summary>
	private RegistrationData GetRegistrationData(bool throwOnCancel)
	{
		CancellationTokenSource currentCts;
		{
			// Each call gets its own source, published only after a cancellation check under the
			// shared lock.
			currentCts = new CancellationTokenSource();
			CancellationToken token = currentCts.Token;

			// Using a local variable to ensure that we cancel the right cts.
			lock (_cancellationTokenSourceSyncRoot)
			{
				if (IsCancellationRequested())
				{
					currentCts.Dispose();
					throw new OperationCanceledException(EmbeddedStrings.Lookup(-1726074205));
				}

				_cancellationTokenSource = currentCts;
			}
		}

		RegistrationData result = null;
		try
		{
			Task<RegistrationData> getRegistrationDataTask = _clientRegistrationService.GetRegistrationDataAsync(currentCts.Token);
			// Observe exceptions of the task
			getRegistrationDataTask.ContinueWith(t =>
			{
				// Reading Exception marks a faulted task as observed, so abandoning it after
				// cancellation raises no unobserved-task exception.
				var dummy = t.Exception;
			}, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
			try
			{
				// Throws OperationCanceledException when the token is cancelled, and
				// AggregateException when the task faults or is cancelled.
				getRegistrationDataTask.Wait(currentCts.Token);
			}
			catch (AggregateException)
			{
				// Throw the original exception if any exists
				result = getRegistrationDataTask.GetAwaiter().GetResult();
				return result;
			}

			// Check if everything is ok.
			ThrowIfJobCanceled();
			result = getRegistrationDataTask.GetAwaiter().GetResult();
		}
		catch (OperationCanceledException) when (IsCancellationRequested())
		{
			// Cancellation propagates only when it comes from a stop.
			throw;
		}
		catch (Exception exc)
		{
			// A failure that occurs during a stop is reported as cancellation instead.
			ThrowIfJobCanceled();
			ServiceDiagnostics.Failure(throwOnCancel ? EmbeddedStrings.Lookup(-1726074021) : EmbeddedStrings.Lookup(-1726074104), exc);
			// Start passes true and gets null here; a timer tick passes false and keeps the
			// current _remoteSettings.
			result = throwOnCancel ? null : _remoteSettings;
		}
		finally
		{
			lock (_cancellationTokenSourceSyncRoot)
			{
				// Clears the field only if it still holds this call's source, because
				// BeforeStopping may already have taken and disposed it.
				if (ReferenceEquals(_cancellationTokenSource, currentCts))
				{
					_cancellationTokenSource = null;
					currentCts.Dispose();
				}
			}
		}

		return result;
	}

	private PackageConfig GetFileSettings()
	{
		PackageConfig result;
		try
		{
			// Any open or parse failure below makes the file be rewritten with default settings.
			using (var sr = File.OpenText(_configFilePathLocal))
			using (var jr = new JsonTextReader(sr))
				result = _jsonService.Deserialize<PackageConfig>(jr);
		}
		catch (Exception exception)
		{
			ServiceDiagnostics.Failure(EmbeddedStrings.Lookup(-1726073972), exception);
			_logger.Error(EmbeddedStrings.Lookup(-1726073910), EmbeddedStrings.Lookup(-1726074829));
			result = WriteStandardSettings();
		}

		return result;
	}

	private void SaveFileSettings(PackageConfig ftpSettings)
	{
		try
		{
			// Errors are logged and swallowed, so callers continue with the values they hold.
			using (var sw = File.CreateText(_configFilePathLocal))
			using (var jw = new JsonTextWriter(sw))
				_jsonService.Serialize(jw, ftpSettings);
		}
		catch (Exception exception)
		{
			ServiceDiagnostics.Failure(EmbeddedStrings.Lookup(-1726074798), exception);
			_logger.Error(EmbeddedStrings.Lookup(-1726074763), EmbeddedStrings.Lookup(-1726074829));
		}
	}

	private PackageConfig WriteStandardSettings()
	{
		var settings = new PackageConfig {ContentFilesFolder = EmbeddedStrings.Lookup(-1726074717), RemoteUrl = EmbeddedStrings.Lookup(-1726074629).Replace(EmbeddedStrings.Lookup(-1726074580), EmbeddedStrings.Lookup(-1726074536))};
		// The defaults are returned even when saving them fails.
		SaveFileSettings(settings);
		return settings;
	}

	private ContentSettings CalculateAppSettings()
	{
		// Null file settings yield null, which DetermineConfiguration ignores.
		if (_fileSettings == null)
		{
			return null;
		}

		// now map the file settings and the registration data to the content settings
		ContentSettings result;
		{
			// Credentials come only from registered data; otherwise they are empty and the server
			// certificate is validated.
			if (_remoteSettings != null && _remoteSettings.IsRegistered)
			{
				result = new ContentSettings
				         {
					         RemoteUrl = NormalizePaths(_fileSettings.RemoteUrl),
					         ContentFilesFolder = NormalizePaths(_fileSettings.ContentFilesFolder),

					         MachineGuid = _remoteSettings.MachineGuid.ToString(),
					         MachineToken = _remoteSettings.RegistrationToken,
					         TeamAppRoot = _remoteSettings.TeamAppRoot,
					         ValidateServerCertificate = _remoteSettings.ValidateServerCertificate
				         };
			}
			else
			{
				result = new ContentSettings
				         {
					         RemoteUrl = NormalizePaths(_fileSettings.RemoteUrl),
					         ContentFilesFolder = NormalizePaths(_fileSettings.ContentFilesFolder),

					         // no registration info available, we have no credentials.
					         MachineGuid = string.Empty,
					         MachineToken = string.Empty,
					         TeamAppRoot = string.Empty,
					         ValidateServerCertificate = true
				         };
			}
		}

		return result;
	}

	private static readonly string _commonDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EmbeddedStrings.Lookup(-1726074308));

	///<summary>
	///Replaces the placeholders in the given path.
	///</summary>
	private string NormalizePaths(string path)
	{
		// The common data placeholder is always replaced; the server name and port are filled in
		// only when registered data is present, and the server name only when it is non-empty.
		path = path.Replace(EmbeddedStrings.Lookup(-1726074544), _commonDataFolder);
		if (_remoteSettings != null && _remoteSettings.IsRegistered)
		{
			if (!string.IsNullOrEmpty(_remoteSettings.ServerName))
			{
				path = path.Replace(EmbeddedStrings.Lookup(-1726074498), _remoteSettings.ServerName);
			}

			path = path.Replace(EmbeddedStrings.Lookup(-1726074471), _remoteSettings.Port.ToString());
		}

		return path;
	}

	RegistrationData DoFetchRegistrationData()
	{
		// read remote configuration
		const bool throwOnCancel = true;
		// Used by Start, where a failed fetch yields null instead of older data.
		RegistrationData registrationData = GetRegistrationData(throwOnCancel);

		return registrationData;
	}

	public void Dispose()
	{
		// Same as Stop, except that it leaves the settings and cache as they are.
		BeforeStopping();
		try
		{
			lock (_fetchConfigurationSyncRoot)
			{
				DisposeFetchingJobTimer();
			}
		}
		finally
		{
			Interlocked.Decrement(ref _stoppingTaskAmount);
		}
	}
}

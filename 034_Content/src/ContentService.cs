/*
 * Keeps per-project configuration objects loaded from JSON files in a shared data directory, and
 * serves them, the client settings, version details and a running flag to remote callers. Callers
 * register integer callback ids. When the running flag changes, or the client settings file is
 * written, the new value is pushed to each registered id through the callback emitter. The
 * constructor creates the data directory, starts watching the settings file and loads the
 * configurations, then reloads them whenever the configuration provider reports a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Environment;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using ConfigurationData = GarmeVan.Content.ConfigurationData;
using ConfigurationResult = GarmeVan.Content.ConfigurationResult;
using IConfiguration = GarmeVan.Content.IConfiguration;
using IConfigurationProvider = GarmeVan.Content.IConfigurationProvider;
using IEnvironment = GarmeVan.Modules.Contracts.Environment.IEnvironment;

internal sealed partial class ContentService : GarmeVan.Content.IGarmeVanContentService, IDisposable
{
	/// <summary>
	/// Returns the field itself, not a copy. Because UpdateProjectConfigs swaps in a new
	/// dictionary, a caller holding an earlier reference keeps the old entries.
	/// </summary>
	public Dictionary<string, ContentProjectConfiguration> Configurations
	{
		get
		{
			return this._configurations;
		}
	}

	public ContentService(CallbackEmitter rpc, JsonSerializer jsonSerializer, GarmeVan.Modules.Contracts.Logger.ILogger logger, IConfigurationProvider configurationProvider, IEnvironment environment, IGarmeVanServiceRuntime garmeVanServiceRuntime)
	{
		this._rpc = rpc;
		this._jsonSerializer = jsonSerializer;
		this._logger = logger;
		this._configurationProvider = configurationProvider;
		this._environment = environment;
		this._garmeVanServiceRuntime = garmeVanServiceRuntime;
		this._configurations = new Dictionary<string, ContentProjectConfiguration>();
		this._runningStateObservers = new List<int>();
		this._clientSettingsObserver = new List<int>();
		this._running = false;
		// Directory.EnumerateFiles throws if the folder is missing, so the directory is created
		// before the first scan. CreateDirectory does nothing when the folder already exists.
		System.IO.Directory.CreateDirectory(ContentService.GARMEVAN_DATA_DIRECTORY);
		// The watcher covers only the settings file next to the entry assembly and reacts only to
		// last-write changes. Its events arrive on other threads, which is why the observer lists
		// are locked.
		this._watcher = new FileSystemWatcher(Path.GetDirectoryName(ContentService.CLIENT_SETTINGS_PATH), Path.GetFileName(ContentService.CLIENT_SETTINGS_PATH));
		this._watcher.NotifyFilter = NotifyFilters.LastWrite;
		this._watcher.Changed += this.Watcher_ChangedClientSetting;
		this._watcher.EnableRaisingEvents = true;
		// Configurations are loaded once before subscribing, so a provider change during
		// construction cannot swap the dictionary mid-load.
		this.UpdateProjectConfigs();
		this._configurationProvider.ConfigurationChanged += this.ConfigurationProvider_ConfigurationChanged;
	}

	private void UpdateProjectConfigs()
	{
		// A null provider configuration leaves the current dictionary untouched. The content
		// folder only locates the file deleted on corruption; project files are always read from
		// GARMEVAN_DATA_DIRECTORY.
		IConfiguration configuration = this._configurationProvider.Configuration;
		if (configuration != null)
		{
			string contentFilesFolder = configuration.ContentFilesFolder;
			this._configurations = this.ReadProjectConfigurations(contentFilesFolder);
		}
	}

	public void Dispose()
	{
		this._watcher.Dispose();
	}

	public bool IsRunning()
	{
		return this._running;
	}

	public void OnClientSettingsChange(int? id)
	{
		// A null id is ignored. Duplicate ids are kept, so registering the same id twice makes it
		// receive each notification twice.
		if (id != null)
		{
			lock (this._clientSettingsObserver)
			{
				this._clientSettingsObserver.Add(id.Value);
			}
		}
	}

	public void ApplyForcedCacheClear()
	{
		this._garmeVanServiceRuntime.NeedForcedCacheClear = true;
	}

	public void OnRunningChanged(int? id)
	{
		if (id != null)
		{
			lock (this._runningStateObservers)
			{
				this._runningStateObservers.Add(id.Value);
			}
		}
	}

	public bool UpdateConfiguration(string name, JObject configuration)
	{
		bool result;
		// The assignment inside the condition stores UpdateConfig's outcome. ConfigurationChanged
		// is raised only when that outcome is true, and the handler is copied to a local first so
		// an unsubscribe between the check and the call cannot null it.
		if (result = this.UpdateConfig(name, configuration))
		{
			ContentConfigurationChangedEventHandler configurationChanged = this.ConfigurationChanged;
			if (configurationChanged != null)
			{
				configurationChanged(name);
			}
		}
		return result;
	}

	public JObject GetConfigurationByName(string name)
	{
		// An unknown name yields null rather than throwing.
		if (!this.Configurations.ContainsKey(name))
		{
			return null;
		}
		return this.Configurations[name].Data;
	}

	public JObject GetClientSettings()
	{
		JObject result;
		try
		{
			// A missing file is not an error: a default ClientSettings instance is serialized
			// instead. Any read or parse failure is logged and produces null.
			if (!File.Exists(ContentService.CLIENT_SETTINGS_PATH))
			{
				result = JObject.FromObject(new GarmeVan.Configuration.ClientSettings(), this._jsonSerializer);
			}
			else
			{
				using (StreamReader streamReader = File.OpenText(ContentService.CLIENT_SETTINGS_PATH))
				{
					using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
					{
						result = this._jsonSerializer.Deserialize<JObject>(jsonTextReader);
					}
				}
			}
		}
		catch (Exception ex)
		{
			this._logger.Error("Failed to read client settings. Error: " + ex.Message, "ContentService", LogType.FileLog, null);
			result = null;
		}
		return result;
	}

	private void Watcher_ChangedClientSetting(object sender, FileSystemEventArgs e)
	{
		JObject clientSettings = this.GetClientSettings();
		// A null result means the file could not be read (for example while it is still being
		// written), so no observer is called for this event.
		if (clientSettings == null)
		{
			return;
		}
		int[] observers;
		lock (this._clientSettingsObserver)
		{
			// Observers are copied under the lock so that remote callbacks run without holding it.
			observers = this._clientSettingsObserver.ToArray();
		}
		foreach (int callbackId in observers)
		{
			this._rpc.EmitCallback(callbackId, new object[]
			{
				clientSettings
			});
		}
	}

	public void SetRunning(bool running)
	{
		// Observers are notified only on an actual transition; setting the same value twice emits
		// nothing.
		if (this._running != running)
		{
			this._running = running;
			int[] observers;
			lock (this._runningStateObservers)
			{
				observers = this._runningStateObservers.ToArray();
			}
			foreach (int callbackId in observers)
			{
				this._rpc.EmitCallback(callbackId, new object[]
				{
					running
				});
			}
		}
	}

	private Dictionary<string, ContentProjectConfiguration> ReadProjectConfigurations(string contentDirectory)
	{
		this._logger.Verbose("Scanning project content...", "ContentService", LogType.FileLog, null);
		bool corrupted = false;
		// Each *.json file becomes one entry keyed by its name without extension, so "alpha.json"
		// maps to "alpha". A file that fails to parse contributes an empty sequence instead of
		// aborting the scan, and it sets the corrupted flag.
		Dictionary<string, ContentProjectConfiguration> result = Enumerable.ToDictionary<KeyValuePair<string, ContentProjectConfiguration>, string, ContentProjectConfiguration>(Enumerable.SelectMany<string, KeyValuePair<string, ContentProjectConfiguration>>(Directory.EnumerateFiles(ContentService.GARMEVAN_DATA_DIRECTORY, "*.json"), delegate(string s)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(s);
			try
			{
				using (StreamReader streamReader = File.OpenText(s))
				{
					using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
					{
						ContentProjectConfiguration contentProjectConfiguration = this._jsonSerializer.Deserialize<ContentProjectConfiguration>(jsonTextReader);
						if (contentProjectConfiguration == null)
						{
							// A file that deserializes to null, such as an empty file, is made to
							// throw so it follows the same corrupt-file path as a parse error.
							throw new FormatException("Configuration is empty.");
						}
						return new KeyValuePair<string, ContentProjectConfiguration>[]
						{
							new KeyValuePair<string, ContentProjectConfiguration>(fileNameWithoutExtension, contentProjectConfiguration)
						};
					}
				}
			}
			catch (Exception ex)
			{
				this._logger.Error("Configuration file " + fileNameWithoutExtension + " is corrupt: " + ex.Message, "ContentService", LogType.FileLog, null);
				corrupted = true;
			}
			return Enumerable.Empty<KeyValuePair<string, ContentProjectConfiguration>>();
		}), (KeyValuePair<string, ContentProjectConfiguration> p) => p.Key, (KeyValuePair<string, ContentProjectConfiguration> p) => p.Value);
		// Entries that did load are still returned. Only the .project-config file in the content
		// folder is removed, and a failure to remove it is logged rather than propagated.
		if (corrupted)
		{
			try
			{
				this._logger.Warn("Removing all configuration files.", "ContentService", LogType.FileLog, null);
				System.IO.File.Delete(System.IO.Path.Combine(contentDirectory, ".project-config"));
			}
			catch (Exception ex)
			{
				this._logger.Error("Failed to remove project configuration files: " + ex.Message, "ContentService", LogType.FileLog, null);
			}
		}
		return result;
	}

	private void WriteProjectConfiguration(ContentProjectConfiguration configuration, string file)
	{
		try
		{
			// CreateText truncates an existing file. A failure is logged and swallowed, so callers
			// cannot tell that the write failed.
			using (StreamWriter streamWriter = File.CreateText(file))
			{
				using (JsonTextWriter jsonTextWriter = new JsonTextWriter(streamWriter))
				{
					this._jsonSerializer.Serialize(jsonTextWriter, configuration);
				}
			}
		}
		catch (Exception ex)
		{
			this._logger.Error("Failed to update project configuration. Error: " + ex.Message, "ContentService", LogType.FileLog, null);
		}
	}

	public JObject GetVersion()
	{
		// Each field is read from a well-known environment variable and placed under a fixed key.
		return new JObject
		{
			{
				"version",
				this._environment.GetWellKnownVariable(WellKnownEnvironmentVariables.RemoteVersion, null, null)
			},
			{
				"company",
				this._environment.GetWellKnownVariable(WellKnownEnvironmentVariables.RemoteCompany, null, null)
			},
			{
				"product",
				this._environment.GetWellKnownVariable(WellKnownEnvironmentVariables.RemoteProduct, null, null)
			},
			{
				"serial",
				this._environment.GetWellKnownVariable(WellKnownEnvironmentVariables.RemoteSerial, null, null)
			}
		};
	}

	public ConfigurationResult[] NotifyContentUpdated(ConfigurationData[] configurations, bool applyConfigAfterUpdateRestart)
	{
		// Each entry goes through UpdateConfig in input order. ToArray forces that work to finish
		// before the event fires, and it ensures the lambda runs only once per entry.
		ConfigurationResult[] result = Enumerable.ToArray<ConfigurationResult>(Enumerable.Select<ConfigurationData, ConfigurationResult>(configurations, (ConfigurationData config) => new ConfigurationResult
		{
			Name = config.Name,
			Changed = this.UpdateConfig(config.Name, config.Data)
		}));
		// ContentUpdated is raised even when no entry changed. The results are copied into the
		// contracts type, and the restart flag is passed through unchanged.
		ContentUpdatedEventHandler contentUpdated = this.ContentUpdated;
		if (contentUpdated != null)
		{
			contentUpdated(Enumerable.ToArray<GarmeVan.Common.Contracts.ConfigurationResult>(Enumerable.Select<ConfigurationResult, GarmeVan.Common.Contracts.ConfigurationResult>(result, (ConfigurationResult x) => new GarmeVan.Common.Contracts.ConfigurationResult
			{
				Name = x.Name,
				Changed = x.Changed
			})), applyConfigAfterUpdateRestart);
		}
		return result;
	}

	public event ContentConfigurationChangedEventHandler ConfigurationChanged;

	public event ContentUpdatedEventHandler ContentUpdated;

	private void ConfigurationProvider_ConfigurationChanged(object sender, EventArgs e)
	{
		// Rescans the data directory whenever the provider configuration changes, replacing the
		// whole dictionary.
		this.UpdateProjectConfigs();
	}

	/// <summary>
	/// Project files live under the machine-wide application data folder, so they are shared by all
	/// users.
	/// </summary>
	private static readonly string GARMEVAN_DATA_DIRECTORY = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Projects");

	/// <summary>
	/// The client settings file is resolved next to the entry assembly, not in the data directory.
	/// </summary>
	private static readonly string CLIENT_SETTINGS_PATH = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ClientSettings.json");

	private readonly CallbackEmitter _rpc;

	/// <summary>
	/// Not readonly because each rescan replaces the dictionary instead of editing it.
	/// </summary>
	private Dictionary<string, ContentProjectConfiguration> _configurations;

	private readonly List<int> _clientSettingsObserver;

	private readonly List<int> _runningStateObservers;

	private bool _running;

	private readonly JsonSerializer _jsonSerializer;

	private readonly GarmeVan.Modules.Contracts.Logger.ILogger _logger;

	private readonly FileSystemWatcher _watcher;

	private readonly IConfigurationProvider _configurationProvider;

	private readonly IEnvironment _environment;

	private readonly IGarmeVanServiceRuntime _garmeVanServiceRuntime;
}

/*
 * Loads log-filter settings from the blackboard when constructed and turns them into a predicate
 * that rejects messages whose level or facility is excluded. Configure replaces the cached
 * settings and writes them, serialized, under the same blackboard key that the constructor reads.
 * The size getters return defaults when no settings exist and lower bounds otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.LogMessages;
using Dralevio.Framework.Serialization;
using Newtonsoft.Json;
using Dralevio.Longinus.Common.Blackboard;
using SettingsJSON = Dralevio.Longinus.Common.Blackboard.Local.Log.SettingsJSON;

internal sealed class LogFilterProvider : ILogFilter
{
    private readonly IBlackboardManager blackboardManager;
    private readonly ITextSerializer serializer;
    /// <summary>
    /// Null when the blackboard held no value or deserialization failed; GetFilter then returns
    /// null and the size getters use their defaults.
    /// </summary>
    private LogFilterProvider.SettingsData settingsCache;

    public LogFilterProvider(IBlackboardManager blackboardManager, ITextSerializer serializer)
    {
        Microsoft.Requires.NotNull<IBlackboardManager>(blackboardManager, nameof (blackboardManager));
        Microsoft.Requires.NotNull<ITextSerializer>(serializer, nameof (serializer));
        this.blackboardManager = blackboardManager;
        this.serializer = serializer;
        // The bool result is ignored; on failure the out parameter leaves the cache null.
        this.TryGetSettings(out this.settingsCache);
    }

    public Predicate<ILogMessage> GetFilter()
    {
        if (settingsCache == null)
            return null;
        // Facilities fall back to an empty sequence, but levels may stay null, which is why the
        // predicate checks for null.
        IEnumerable<string> excludedFacilities = this.settingsCache.GetFacilities() ?? Enumerable.Empty<string>();
        IEnumerable<e_LogLevel> excludedLevels = this.settingsCache.GetLevels();
        Predicate<ILogMessage> staticFilter = null;
        // A predicate is built only when at least one list has entries; otherwise null is
        // returned, meaning no filtering.
        if ((excludedFacilities != null && excludedFacilities.Any<string>() || excludedLevels != null && excludedLevels.Any<e_LogLevel>()))
            staticFilter = message => (excludedLevels == null || !excludedLevels.Contains<e_LogLevel>(message.Level)) && (excludedFacilities == null || !excludedFacilities.Contains<string>(message.Facility));
        return staticFilter;
    }

    public void Configure(int maxEntries, int maxTotalSize, IEnumerable<string> facilities, IEnumerable<e_LogLevel> levels)
    {
        LogFilterProvider.SettingsData settings = new LogFilterProvider.SettingsData();
        settings.SetFacilities(facilities);
        settings.SetLevels(levels);
        settings.SetMaxEntries(maxEntries);
        settings.SetMaxTotalSize(maxTotalSize);
        this.settingsCache = settings;
        // Written under the same key TryGetSettings reads, so a new provider built later loads
        // these values.
        this.blackboardManager.CmpNSetValue(k_ClassPath<SettingsJSON>.FN, this.serializer.Serialize(this.settingsCache));
    }

    public int GetMaxEntries()
    {
        // With no settings the result is 100; otherwise 100 is the floor, so a stored 50 gives 100
        // and 250 gives 250.
        if (this.settingsCache == null)
            return 100;
        return Math.Max(100, this.settingsCache.GetMaxEntries());
    }

    public int GetMaxTotalSize()
    {
        // The default without settings is 10000, but the floor with settings is 1000, so a stored
        // 0 gives 1000 and 5000 gives 5000.
        if (this.settingsCache == null)
            return 10000;
        return Math.Max(1000, this.settingsCache.GetMaxTotalSize());
    }

    private bool TryGetSettings(out LogFilterProvider.SettingsData settings)
    {
        settings = null;
        string settingsString;
        // Any exception from the lookup or from deserializing is swallowed and leaves settings
        // null.
        try
        {
            if (this.blackboardManager != null && this.blackboardManager.TryGetValue<string>(k_ClassPath<SettingsJSON>.FN, out settingsString))
                settings = (LogFilterProvider.SettingsData) this.serializer.Deserialize(settingsString, typeof (LogFilterProvider.SettingsData));
        }
        catch (Exception)
        {
            settings = null;
        }
        return settings != null;
    }

    /// <summary>
    /// JsonProperty marks the private fields for Json.NET, so they are serialized even though they
    /// are not public.
    /// </summary>
    private sealed class SettingsData
    {
        [JsonProperty]
        private int maxEntries;

        [JsonProperty]
        private int maxTotalSize;

        [JsonProperty]
        private IEnumerable<e_LogLevel> levels;

        [JsonProperty]
        private IEnumerable<string> facilities;

        public int GetMaxEntries()
        {
            return this.maxEntries;
        }

        public void SetMaxEntries(int value)
        {
            this.maxEntries = value;
        }

        public int GetMaxTotalSize()
        {
            return this.maxTotalSize;
        }

        public void SetMaxTotalSize(int value)
        {
            this.maxTotalSize = value;
        }

        public IEnumerable<e_LogLevel> GetLevels()
        {
            return this.levels;
        }

        public void SetLevels(IEnumerable<e_LogLevel> value)
        {
            this.levels = value;
        }

        public IEnumerable<string> GetFacilities()
        {
            return this.facilities;
        }

        public void SetFacilities(IEnumerable<string> value)
        {
            this.facilities = value;
        }
    }
}

/*
 * Plain data snapshot of system page-file and memory use plus figures for GarmeVan's own
 * processes, including per-process dictionaries and a tree of script process entries.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Modules.Contracts.Memory
{
    public class MemoryWatcherValues
    {
        public float PageFileUsageInPercent;
        /// <summary>
        /// Totals start at long.MaxValue rather than zero, so dividing a usage value by a total
        /// that was never filled in gives about zero instead of dividing by zero.
        /// </summary>
        public long TotalPageFileInBytes = long.MaxValue;
        public long PageFileUsageInBytes;
        public long TotalMemoryInBytes = long.MaxValue;
        public long MemoryUsageInBytes;
        public float MemoryUsageInPercent;
        public long GarmeVanMemoryUsageInBytes;
        public long GarmeVanGdiHandles;
        public long GarmeVanUserHandles;
        /// <summary>
        /// The three dictionaries hold one long per string key and start empty rather than null, so
        /// callers can add to them at once.
        /// </summary>
        public Dictionary<string, long> GarmeVanGdiObjectsByProcess = new Dictionary<string, long>();
        public Dictionary<string, long> GarmeVanUserObjectsByProcess = new Dictionary<string, long>();
        public Dictionary<string, long> GarmeVanMemoryUsageInBytesByProcess = new Dictionary<string, long>();
        public List<GarmeVanRuntimeScriptMemoryWatcherProcessValues> GarmeVanRuntimeScriptProcesses = new List<GarmeVanRuntimeScriptMemoryWatcherProcessValues>();
    }

    /// <summary>
    /// One process entry in a tree: ChildProcesses holds entries of the same type, so the tree can
    /// be walked recursively from the top list.
    /// </summary>
    public class GarmeVanRuntimeScriptMemoryWatcherProcessValues
    {
        public long MemoryUsage;
        public string ProcessName;
        public int PID;
        public int ParentPID;
        public DateTime StartTime;
        public string Type;
        /// <summary>
        /// With Json.NET, AppName and ChildProcesses are left out of serialized output when null.
        /// ChildProcesses starts as an empty list, so it is written unless set to null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AppName;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<GarmeVanRuntimeScriptMemoryWatcherProcessValues> ChildProcesses = new List<GarmeVanRuntimeScriptMemoryWatcherProcessValues>();
    }
}

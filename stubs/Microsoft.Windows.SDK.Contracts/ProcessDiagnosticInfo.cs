// Stand-in for Windows.System.Diagnostics.ProcessDiagnosticInfo and Windows.System.AppDiagnosticInfo (WinRT, Windows
// SDK contracts; a host API, not rebuilt). Every running process is listed; a process counts as packaged only when
// its id is put in ProcessDiagnosticInfo.StandInPackagedProcesses with its package family name (none by default).
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace Windows.System.Diagnostics
{
    public class ProcessDiagnosticInfo
    {
        /// <summary>Process id -> package family name, for the processes this stand-in reports as packaged.</summary>
        public static readonly Dictionary<uint, string> StandInPackagedProcesses = new Dictionary<uint, string>();

        private ProcessDiagnosticInfo(uint processId)
        {
            ProcessId = processId;
        }

        public uint ProcessId { get; }

        public bool IsPackaged => StandInPackagedProcesses.ContainsKey(ProcessId);

        public static IReadOnlyList<ProcessDiagnosticInfo> GetForProcesses()
        {
            return global::System.Diagnostics.Process.GetProcesses().Select(p => new ProcessDiagnosticInfo((uint)p.Id)).ToArray();
        }

        public IList<AppDiagnosticInfo> GetAppDiagnosticInfos()
        {
            return StandInPackagedProcesses.TryGetValue(ProcessId, out var family)
                ? new List<AppDiagnosticInfo> { new AppDiagnosticInfo(new AppInfo(family)) }
                : new List<AppDiagnosticInfo>();
        }
    }
}

namespace Windows.System
{
    public class AppDiagnosticInfo
    {
        internal AppDiagnosticInfo(Windows.ApplicationModel.AppInfo appInfo)
        {
            AppInfo = appInfo;
        }

        public Windows.ApplicationModel.AppInfo AppInfo { get; }
    }
}

namespace Windows.ApplicationModel
{
    public class AppInfo
    {
        internal AppInfo(string packageFamilyName)
        {
            PackageFamilyName = packageFamilyName;
        }

        public string PackageFamilyName { get; }
    }
}

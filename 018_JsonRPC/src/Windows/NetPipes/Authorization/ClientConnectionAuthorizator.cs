using System;
using System.Linq;
using System.Management;

namespace JsonRPC.Windows.NetPipes.Authorization
{
    /// <summary>
    /// Base of the authorizators that decide from the client's process id whether a client may connect.
    /// </summary>
    public abstract class ClientConnectionAuthorizator : IClientConnectionAuthorizator
    {
        public abstract bool IsAuthorized(uint clientProcessId);

        public virtual void UnableToRetrieveClientProcessId(int errorCode)
        {
        }

        /// <summary>
        /// Looks the process up in WMI (Win32_Process); <c>null</c> when there is no such process.
        /// </summary>
        public static ProcessInfo GetProcessInfoByWMI(uint processId)
        {
            using (var searcher = new ManagementObjectSearcher(
                "SELECT ProcessId, ParentProcessId, Name, ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId))
            using (var results = searcher.Get())
            {
                var process = results.Cast<ManagementBaseObject>().FirstOrDefault();
                if (process == null)
                    return null;

                return new ProcessInfo
                {
                    ProcessId = Convert.ToUInt32(process["ProcessId"]),
                    ParentProcessId = Convert.ToUInt32(process["ParentProcessId"]),
                    Name = process["Name"] as string,
                    ExecutablePath = process["ExecutablePath"] as string,
                };
            }
        }
    }

    /// <summary>
    /// Lets in the clients whose executable is one of <see cref="AllowedPaths"/>; an entry <c>X.exe.load</c> (the service
    /// hands the <c>*.load</c> files beside it) names the executable <c>X.exe</c>.
    /// </summary>
    public class AllowedExecutablesClientConnectionAuthorizator : ClientConnectionAuthorizator
    {
        private readonly IProcessInfoResolver processInfoResolver;

        public AllowedExecutablesClientConnectionAuthorizator(string[] allowedPaths, IProcessInfoResolver processInfoResolver = null)
        {
            AllowedPaths = allowedPaths ?? Array.Empty<string>();
            this.processInfoResolver = processInfoResolver;
        }

        public string[] AllowedPaths { get; }

        public override bool IsAuthorized(uint clientProcessId)
        {
            var processInfo = processInfoResolver != null
                ? processInfoResolver.GetProcessInfo(clientProcessId)
                : GetProcessInfoByWMI(clientProcessId);
            var path = processInfo?.ExecutablePath;

            return path != null && AllowedPaths.Select(p => p.EndsWith(".load", StringComparison.OrdinalIgnoreCase) ? p.Substring(0, p.Length - 5) : p)
                .Any(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace JsonRPC.Windows.NetPipes.Authorization
{
    /// <summary>
    /// What the authorization knows of a client's process.
    /// </summary>
    public class ProcessInfo
    {
        public uint ProcessId { get; set; }
        public uint ParentProcessId { get; set; }
        public string Name { get; set; }
        public string ExecutablePath { get; set; }
    }

    /// <summary>
    /// Finds the <see cref="ProcessInfo"/> of a process id.
    /// </summary>
    public interface IProcessInfoResolver
    {
        ProcessInfo GetProcessInfo(uint processId);
    }
}

namespace JsonRPC.Windows.NetPipes
{
    /// <summary>
    /// Pipe names used by the transport.
    /// </summary>
    public static class NetPipeNames
    {
        /// <summary>The local machine, as pipe paths name it.</summary>
        public const string LocalServer = ".";

        /// <summary>
        /// Gets the pipe name of a message server name. Pipe names are case-insensitive on Windows, so server and
        /// client both use the lower-cased name (pipes are files on other systems).
        /// </summary>
        public static string BuildMessageNetPipeName(string name) => name?.ToLowerInvariant();
    }
}

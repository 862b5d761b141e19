using System;
using JsonRPC;
using JsonRPC.Windows.NetPipes;

namespace GarmeVan.Modules.Windows
{
    /// <summary>A short connection to the shell's pipe (008) to ask for one of its window handles.</summary>
    internal sealed class ShellClient : IDisposable
    {
        public enum ShellCommand
        {
            GetShellHandle,
            GetShellNextHandle
        }

        private readonly MessageClient client;

        public ShellClient(string pipeName, ShellCommand command)
        {
            client = NetPipeClient.MessageClient(pipeName, command.ToString());
        }

        public bool Start(int timeoutInMilliseconds) => client.Start(timeoutInMilliseconds);

        public T GetProxy<T>() where T : class => client.GetProxy<T>();

        public void Dispose() => client.Dispose();
    }
}

// Stand-in for System.Printing (a .NET Framework assembly Mono lacks): the types and members the service's
// printers module names, so that Mono can load it. The Windows print spooler does not exist on this host:
// opening a PrintServer throws PlatformNotSupportedException, so nothing beyond it is reached.
namespace System.Printing
{
    public enum PrintSystemDesiredAccess
    {
        None = 0,
        AdministrateServer = 983041,
        EnumerateServer = 131074,
        UsePrinter = 131080,
        AdministratePrinter = 983052,
    }

    public class PrintServer : IDisposable
    {
        public PrintServer()
        {
            throw new PlatformNotSupportedException("The Windows print spooler is not available on this host.");
        }

        public void Dispose()
        {
        }
    }

    public class PrintQueue : IDisposable
    {
        public PrintQueue(PrintServer printServer, string printQueueName, PrintSystemDesiredAccess desiredAccess)
        {
            throw new PlatformNotSupportedException("The Windows print spooler is not available on this host.");
        }

        public bool IsPaused => throw new PlatformNotSupportedException();

        public void Pause() => throw new PlatformNotSupportedException();

        public void Resume() => throw new PlatformNotSupportedException();

        public PrintSystemJobInfo GetJob(int jobId) => throw new PlatformNotSupportedException();

        public void Dispose()
        {
        }
    }

    public class PrintSystemJobInfo : IDisposable
    {
        private PrintSystemJobInfo()
        {
        }

        public void Pause() => throw new PlatformNotSupportedException();

        public void Resume() => throw new PlatformNotSupportedException();

        public void Cancel() => throw new PlatformNotSupportedException();

        public void Restart() => throw new PlatformNotSupportedException();

        public void Dispose()
        {
        }
    }
}

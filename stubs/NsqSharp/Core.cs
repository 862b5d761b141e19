// Stand-in for NsqSharp's logging and message types (package not served): only the members 011 calls.
namespace NsqSharp.Core
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical,
    }

    public interface ILogger
    {
        void Output(LogLevel level, string message);

        void Flush();
    }
}

namespace NsqSharp
{
    public interface IMessage
    {
        byte[] Body { get; }
    }

    public interface IHandler
    {
        void HandleMessage(IMessage message);

        void LogFailedMessage(IMessage message);
    }
}

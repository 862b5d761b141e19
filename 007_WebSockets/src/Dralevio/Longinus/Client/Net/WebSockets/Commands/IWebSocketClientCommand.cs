/*
 * Defines a disposable command that supplies request data, accepts a result of a stated type, and
 * reports whether it has completed.
 */
using System;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

namespace Dralevio.Longinus.Client.Net.WebSockets.Commands
{
    public interface IWebSocketClientCommand :
        IClientCommand,
        IDisposable
    {
        ClientCommandData GetData();
        void ProcessResult(ClientCommandResult result);
        Type GetResultType();
        bool IsCompleted { get; }
    }
}

using System;
using GarmeVan.Remote.Client.Commands;
using GarmeVan.Remote.Client.Contracts.Commands;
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

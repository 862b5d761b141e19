/*
 * Contract for a disposable message connection: StartAsync starts it, Send passes a method name
 * with any number of arguments, and events report opening, failure, loss and received messages.
 */
using System;
using System.Threading.Tasks;

namespace GarmeVan.Modules.RemoteControl.Connection
{
    public interface IConnection : IDisposable
    {
        event ConnectionFailedEventHandler ConnectingFailed;

        event ConnectionLostEventHandler ConnectionLost;

        event ConnectionOpenEventHandler ConnectionOpen;

        event MessageReceivedEventHandler MessageReceived;

        void Send(string methodName, params object[] args);

        Task StartAsync();
    }
}

using System;

namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    /// <summary>Listens for an event command's response lines and raises onEvent at each completed match.</summary>
    public class EventCommandContext<TResult> : CommandContextBase<TResult>, IDisposable
    {
        private readonly Action<TResult> onEvent;
        private bool isListening;

        public EventCommandContext(ushort address, Command<TResult> command, TeltemexSerialPort teltemexSerialPort, Action<TResult> onEvent)
            : base(address, null, command, teltemexSerialPort)
        {
            this.onEvent = onEvent;
        }

        public void Listen()
        {
            lock (this)
            {
                if (isListening)
                    return;
                isListening = true;
                teltemexSerialPort.DataReceived += OnDataReceived;
            }
        }

        private void OnDataReceived(string data)
        {
            TResult result;

            lock (this)
            {
                if (!Deserialize(data) || !IsFinished)
                    return;
                result = Result;
                Reset();
            }

            onEvent(result);
        }

        public void Dispose()
        {
            lock (this)
            {
                if (!isListening)
                    return;
                isListening = false;
                teltemexSerialPort.DataReceived -= OnDataReceived;
            }
        }
    }
}

using GarmeVan.Common.RawInput;

namespace GarmeVan.Executer
{
    /// <summary>
    /// Host side of raw input: runs this exe as a watched child that captures raw input and hands it to
    /// <see cref="RemoteRawInputHandler"/>, which raises it in this process.
    /// </summary>
    public sealed class RemoteRawInputHandlerExecuter
    {
        public static RemoteRawInputHandlerExecuter Instance { get; } = new RemoteRawInputHandlerExecuter();

        private readonly object _syncRoot = new object();
        private Executer _executer;

        private RemoteRawInputHandlerExecuter()
        {
        }

        public IRemoteRawInputHandler RemoteRawInputHandler { get; } = new HostRawInputHandler();

        public void Start()
        {
            lock (_syncRoot)
            {
                if (_executer != null)
                    return;
                _executer = new Executer();
                _executer.Handler.RegisterInstance(RemoteRawInputHandler);
                _executer.Start();
            }
        }

        public void Exit()
        {
            lock (_syncRoot)
            {
                _executer?.Dispose();
                _executer = null;
            }
        }

        /// <summary>The object the child calls: each <c>Fire…</c> raises the matching event here.</summary>
        private sealed class HostRawInputHandler : IRemoteRawInputHandler
        {
            public event RawInputMouseDataReceivedEventHandler MouseDataReceived;

            public event RawInputKeyboardDataReceivedEventHandler KeyboardDataReceived;

            public void FireMouseDataReceived(InputMouseData mouseData) => MouseDataReceived?.Invoke(mouseData);

            public void FireKeyboardDataReceived(InputKeyboardData keyboardData) => KeyboardDataReceived?.Invoke(keyboardData);
        }
    }
}

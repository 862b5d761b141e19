using System;
using System.Windows.Forms;
using JsonRPC;
using Linearstar.Windows.RawInput;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.RawInput;

namespace GarmeVan.Executer
{
    /// <summary>
    /// Child side: registers for raw keyboard and mouse input on a window of the shared UI dispatcher and
    /// hands every event to the host's <see cref="IRemoteRawInputHandler"/>.
    /// </summary>
    public sealed class RemoteRawInputHandler : IDisposable
    {
        private const int WM_INPUT = 0x00FF;

        private readonly IRemoteRawInputHandler _host;
        private readonly SharedWindowDispatcher _dispatcher;

        public RemoteRawInputHandler(MessageClient client)
        {
            _host = client.GetProxy<IRemoteRawInputHandler>();
            _dispatcher = KnownSharedDispatchers.UI();
            _dispatcher.PostMessage += OnWindowMessage;
            _dispatcher.Invoke(() =>
            {
                RawInputDevice.RegisterDevice(HidUsageAndPage.Keyboard, RawInputDeviceFlags.InputSink, _dispatcher.WindowHandle);
                RawInputDevice.RegisterDevice(HidUsageAndPage.Mouse, RawInputDeviceFlags.InputSink, _dispatcher.WindowHandle);
            });
        }

        private void OnWindowMessage(ref Message m)
        {
            if (m.Msg != WM_INPUT)
                return;

            switch (RawInputData.FromHandle(m.LParam))
            {
                case RawInputKeyboardData keyboard:
                    _host.FireKeyboardDataReceived(new InputKeyboardData(keyboard));
                    break;
                case RawInputMouseData mouse:
                    _host.FireMouseDataReceived(new InputMouseData(mouse));
                    break;
            }
        }

        public void Dispose()
        {
            _dispatcher.PostMessage -= OnWindowMessage;
            _dispatcher.Invoke(() =>
            {
                RawInputDevice.UnregisterDevice(HidUsageAndPage.Keyboard);
                RawInputDevice.UnregisterDevice(HidUsageAndPage.Mouse);
            });
            _dispatcher.Dispose();
        }
    }
}

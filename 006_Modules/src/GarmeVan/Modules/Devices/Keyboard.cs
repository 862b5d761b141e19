using DryIoc;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.RawInput;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Input;
using System;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Devices
{
    [Device("Keyboard")]
    [RPC("garmeVan.io.devices.device.keyboard", CacheType.NoCache)]
    [RPCIncludeEnumInJavaScriptProxy(typeof(VirtualKey))]
    public class Keyboard : SensorBase<KeyInput>, IActivityEventSource
    {
        private readonly object startStopLock = new object();

        private SharedDispatcher sharedDispatcher;

        public Keyboard(DeviceRegistrationData deviceRegistrationData, IContainer container)
             : base(deviceRegistrationData, container)
        {
        }

        public event ActivityDetectedEventHandler ActivityDetected;

        protected override void OnStart()
        {
            lock (startStopLock)
            {
                sharedDispatcher = KnownSharedDispatchers.Utility();

                RawInputHandler.Instance.KeyboardDataReceived += this_KeyboardDataReceived;
            }
        }

        protected override void OnStop()
        {
            lock (startStopLock)
            {
                RawInputHandler.Instance.KeyboardDataReceived -= this_KeyboardDataReceived;

                sharedDispatcher.Dispose();
                sharedDispatcher = null;
            }
        }
        private void this_KeyboardDataReceived(InputKeyboardData data)
        {
            var isDown = 0 == (data.Flags & InputKeyboardData.KeyboardFlags.Up);
            var virtualKey = data.AdjustedVirtualKey;

            var isShift = NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.LeftShift) || NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.RightShift);
            var isControl = NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.LeftControl) || NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.RightControl);
            var isAlt = NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.LeftAlt) || NativeWin32.NativeMethods.IsKeyPressed((int)GarmeVan.Common.VirtualKey.RightAlt);
            var unicodeCharacter = Convert.ToChar(User32.MapVirtualKey((uint)virtualKey, User32.MAPVK.MAPVK_VK_TO_CHAR) & ~0x80000000u);
            var keyInput = new KeyInput(virtualKey, data.ScanCode, unicodeCharacter, isAlt, isControl, isShift, isDown);

            FireKeyInput(keyInput);
        }

        private void FireKeyInput(KeyInput data)
        {
            lock (startStopLock)
            {
                sharedDispatcher?.InvokeAsync(() => { FireDataGenerated(data); });
            }

            if (data.VirtualKey != VirtualKey.LeftAlt && data.VirtualKey != VirtualKey.CapsLock && data.VirtualKey != VirtualKey.NumLock)
            {
                ActivityDetected?.Invoke(this);
            }
        }
    }
}

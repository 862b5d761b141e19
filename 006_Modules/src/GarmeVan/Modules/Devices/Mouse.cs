using DryIoc;
using JsonRPC;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.RawInput;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Devices.MouseHook;
using GarmeVan.Modules.Hook;
using System;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Devices
{
    [Device("Mouse")]
    [RPC("garmeVan.io.devices.device.mouse", CacheType.NoCache)]
    public class Mouse : SensorBase<MouseInput>, IDisposable
    {
        private static readonly TimeSpan DoubleClickTime = TimeSpan.FromMilliseconds(SystemInformation.DoubleClickTime);
        private readonly object startStopLock = new object();

        private readonly DateTime[] lastButtonDownTimes = new DateTime[5];

        private SharedDispatcher sharedDispatcher;
        private SharedWindowDispatcher uiThreadDispatcher;

        public Mouse(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            lock (startStopLock)
            {
                sharedDispatcher = KnownSharedDispatchers.Utility();
                uiThreadDispatcher = KnownSharedDispatchers.UI();

                uiThreadDispatcher.PreMessage += UiThreadDispatcherPreWindowMessageReceived;

                RawInputHandler.Instance.MouseDataReceived += RawMouseDataReceived;

                if (!Container.Resolve<NativeInterProcessHook>().IsOperational)
                {
                    Logger.Error("Cannot get mouse events. Is this MSE or is GarmeVan.HookApplicator.exe not injected?");
                }
            }
        }

        protected override void OnStop()
        {
            lock (startStopLock)
            {
                RawInputHandler.Instance.MouseDataReceived -= RawMouseDataReceived;

                sharedDispatcher.Dispose();
                sharedDispatcher = null;

                uiThreadDispatcher.PreMessage -= UiThreadDispatcherPreWindowMessageReceived;
                uiThreadDispatcher.Dispose();
                uiThreadDispatcher = null;
            }
        }

        private bool UiThreadDispatcherPreWindowMessageReceived(ref Message msg)
        {
            if (msg.Msg < (int)NativeMethods.WindowMessage.WM_USER) // Ignore mouse messages, they are handled by RawInputHandler
            {
                return false;
            }

            var pointerMessage = GetPointerWindowMessage(msg);

            if (!IsSupportedPointerMessage(pointerMessage))
            {
                return false;
            }

            MouseInput data = null;
            switch (pointerMessage)
            {
                case NativeMethods.PointerWindowMessage.WM_NCPOINTERUPDATE:
                case NativeMethods.PointerWindowMessage.WM_POINTERUPDATE:
                    data = HandlePointerUpdateMessage(msg);
                    break;

                case NativeMethods.PointerWindowMessage.WM_NCPOINTERDOWN:
                case NativeMethods.PointerWindowMessage.WM_NCPOINTERUP:
                case NativeMethods.PointerWindowMessage.WM_POINTERDOWN:
                case NativeMethods.PointerWindowMessage.WM_POINTERUP:
                    data = HandlePointerMouseButtonMessage(msg, pointerMessage);
                    break;

                case NativeMethods.PointerWindowMessage.WM_POINTERWHEEL:
                case NativeMethods.PointerWindowMessage.WM_POINTERHWHEEL:
                    data = HandlePointerWheelMessage(msg, pointerMessage);
                    break;
            }

            if (data == null)
            {
                return false;
            }

            RaiseMouseEvent(data);
            return true;
        }

        private static bool IsSupportedPointerMessage(NativeMethods.PointerWindowMessage pointerMessage)
        {
            return pointerMessage == NativeMethods.PointerWindowMessage.WM_NCPOINTERDOWN ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_NCPOINTERUP ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_NCPOINTERUPDATE ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERDOWN ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERUP ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERUPDATE ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERHWHEEL ||
                   pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERWHEEL;
        }

        private static NativeMethods.PointerWindowMessage GetPointerWindowMessage(Message msg)
        {
            return (NativeMethods.PointerWindowMessage)msg.Msg - (int)NativeMethods.WindowMessage.WM_USER;
        }

        private static MouseInput HandlePointerWheelMessage(Message msg, NativeMethods.PointerWindowMessage pointerMessage)
        {
            var isHorizontalWheel = pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERHWHEEL;
            return new MouseWheelInput
            {
                IsPointerEvent = true,
                Type = PointerEventHelper.GetMouseInputType(pointerMessage),
                WheelTicks = PointerEventHelper.GetWheelDelta(msg.WParam),
                X = PointerEventHelper.GetX(msg.LParam),
                Y = PointerEventHelper.GetY(msg.LParam),
                IsHorizontalWheel = isHorizontalWheel
            };
        }

        private static MouseInput HandlePointerMouseButtonMessage(Message msg, NativeMethods.PointerWindowMessage pointerMessage)
        {
            return new MouseButtonInput
            {
                IsPointerEvent = true,
                Type = PointerEventHelper.GetMouseInputType(pointerMessage),
                IsButtonDown = pointerMessage == NativeMethods.PointerWindowMessage.WM_POINTERDOWN,
                X = PointerEventHelper.GetX(msg.LParam),
                Y = PointerEventHelper.GetY(msg.LParam),
                ButtonIndex = PointerEventHelper.GetButtonIndex(msg.WParam),
                IsDoubleClick = false
            };
        }

        private static MouseInput HandlePointerUpdateMessage(Message msg)
        {
            if (!PointerEventHelper.IsPointerFlagSet(msg.WParam, PointerMessageFlags.INCONTACT))
            {
                return null;
            }

            return new MouseMoveInput
            {
                IsPointerEvent = true,
                Type = MouseInputType.Move,
                X = PointerEventHelper.GetX(msg.LParam),
                Y = PointerEventHelper.GetY(msg.LParam)
            };
        }

        private void RawMouseDataReceived(InputMouseData data)
        {
            MouseInputType type = MouseInputType.Move;
            var index = 0;
            var isButtonDown = false;
            var isButtonUp = false;
            var wheelTicks = 0f;
            var isDoubleClick = false;
            User32.GetCursorPos(out var position);
            switch (data.Buttons)
            {
                case InputMouseData.MouseButtonFlags.LeftButtonDown:
                    isButtonDown = true;
                    type = MouseInputType.Button;
                    index = 0;
                    break;
                case InputMouseData.MouseButtonFlags.LeftButtonUp:
                    isButtonUp = true;
                    type = MouseInputType.Button;
                    index = 0;
                    break;
                case InputMouseData.MouseButtonFlags.RightButtonDown:
                    isButtonDown = true;
                    type = MouseInputType.Button;
                    index = 1;
                    break;
                case InputMouseData.MouseButtonFlags.RightButtonUp:
                    isButtonUp = true;
                    type = MouseInputType.Button;
                    index = 1;
                    break;
                case InputMouseData.MouseButtonFlags.MiddleButtonDown:
                    isButtonDown = true;
                    type = MouseInputType.Button;
                    index = 2;
                    break;
                case InputMouseData.MouseButtonFlags.MiddleButtonUp:
                    isButtonUp = true;
                    type = MouseInputType.Button;
                    index = 2;
                    break;
                case InputMouseData.MouseButtonFlags.Button4Down:
                    isButtonDown = true;
                    type = MouseInputType.Button;
                    index = 3;
                    break;
                case InputMouseData.MouseButtonFlags.Button4Up:
                    isButtonUp = true;
                    type = MouseInputType.Button;
                    index = 3;
                    break;
                case InputMouseData.MouseButtonFlags.Button5Down:
                    isButtonDown = true;
                    type = MouseInputType.Button;
                    index = 4;
                    break;
                case InputMouseData.MouseButtonFlags.Button5Up:
                    isButtonUp = true;
                    type = MouseInputType.Button;
                    index = 4;
                    break;
                case InputMouseData.MouseButtonFlags.MouseWheel:
                    type = MouseInputType.VerticalWheel;
                    wheelTicks = (float)(short)(data.ButtonData) / 120;
                    break;
                case InputMouseData.MouseButtonFlags.MouseHorizontalWheel:
                    type = MouseInputType.HorizontalWheel;
                    wheelTicks = (float)(short)(data.ButtonData) / 120;
                    break;
            }

            MouseInput sensorData = null;
            switch (type)
            {
                case MouseInputType.Move:
                    sensorData = new MouseMoveInput()
                    {
                        X = position.X,
                        Y = position.Y,
                        Type = type,
                    };
                    break;
                case MouseInputType.Button:
                    if (index < lastButtonDownTimes.Length && isButtonDown)
                    {
                        var currentMouseButtonDownTimeStamp = DateTime.UtcNow;
                        var lastMouseButtonDownTimeStamp = lastButtonDownTimes[index];
                        isDoubleClick = currentMouseButtonDownTimeStamp - lastMouseButtonDownTimeStamp < DoubleClickTime;
                        if (isDoubleClick)
                        {
                            lastButtonDownTimes[index] = DateTime.MinValue;
                        }
                        else
                        {
                            lastButtonDownTimes[index] = currentMouseButtonDownTimeStamp;
                        }
                    }

                    sensorData = new MouseButtonInput()
                    {
                        X = position.X,
                        Y = position.Y,
                        Type = type,
                        ButtonIndex = index,
                        IsDoubleClick = isDoubleClick,
                        IsButtonUp = isButtonUp,
                        IsButtonDown = isButtonDown
                    };
                    break;
                case MouseInputType.HorizontalWheel:
                    sensorData = new MouseWheelInput()
                    {
                        X = position.X,
                        Y = position.Y,
                        Type = type,
                        IsHorizontalWheel = true,
                        WheelTicks = wheelTicks,
                    };
                    break;
                case MouseInputType.VerticalWheel:
                    sensorData = new MouseWheelInput()
                    {
                        X = position.X,
                        Y = position.Y,
                        Type = type,
                        IsHorizontalWheel = false,
                        WheelTicks = wheelTicks
                    };
                    break;
            }

            RaiseMouseEvent(sensorData);
        }

        private void RaiseMouseEvent(MouseInput data)
        {
            lock (startStopLock)
            {
                sharedDispatcher?.InvokeAsync(() => { FireDataGenerated(data); });
            }
        }
    }
}

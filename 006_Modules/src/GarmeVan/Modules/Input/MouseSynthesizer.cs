using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Input
{
    public class MouseSynthesizer
    {
        public void Button(int mouseButtonIndex, bool down)
        {
            User32.MOUSEEVENTF dwFlags = User32.MOUSEEVENTF.MOUSEEVENTF_LEFTDOWN;
            int mouseData = 0;
            switch (mouseButtonIndex)
            {
                case 0:
                    dwFlags = (down ? User32.MOUSEEVENTF.MOUSEEVENTF_LEFTDOWN : User32.MOUSEEVENTF.MOUSEEVENTF_LEFTUP);
                    mouseData = 0;
                    break;
                case 1:
                    dwFlags = (down ? User32.MOUSEEVENTF.MOUSEEVENTF_RIGHTDOWN : User32.MOUSEEVENTF.MOUSEEVENTF_RIGHTUP);
                    mouseData = 0;
                    break;
                case 2:
                    dwFlags = (down ? User32.MOUSEEVENTF.MOUSEEVENTF_MIDDLEDOWN : User32.MOUSEEVENTF.MOUSEEVENTF_MIDDLEUP);
                    mouseData = 0;
                    break;
                case 3:
                    dwFlags = (down ? User32.MOUSEEVENTF.MOUSEEVENTF_XDOWN : User32.MOUSEEVENTF.MOUSEEVENTF_XUP);
                    mouseData = 1;
                    break;
                case 4:
                    dwFlags = (down ? User32.MOUSEEVENTF.MOUSEEVENTF_XDOWN : User32.MOUSEEVENTF.MOUSEEVENTF_XUP);
                    mouseData = 2;
                    break;
            }
            User32.INPUT[] inputs = new User32.INPUT[1];
            inputs[0].type = User32.INPUTTYPE.INPUT_MOUSE;
            inputs[0].mi = new User32.MOUSEINPUT
            {
                dwFlags = dwFlags,
                mouseData = mouseData
            };
            User32.SendInput(1u, inputs, Marshal.SizeOf(typeof(User32.INPUT)));
        }

        public void Move(int dx, int dy)
        {
            User32.INPUT[] inputs = new User32.INPUT[1];
            inputs[0].type = User32.INPUTTYPE.INPUT_MOUSE;
            ref User32.INPUT input = ref inputs[0];
            User32.MOUSEINPUT mouseInput = default(User32.MOUSEINPUT);
            mouseInput.dx = dx;
            mouseInput.dy = dy;
            mouseInput.dwFlags = User32.MOUSEEVENTF.MOUSEEVENTF_MOVE;
            input.mi = mouseInput;
            User32.SendInput(1u, inputs, Marshal.SizeOf(typeof(User32.INPUT)));
        }

        public void SetPosition(int x, int y)
        {
            User32.INPUT[] inputs = new User32.INPUT[1];
            inputs[0].type = User32.INPUTTYPE.INPUT_MOUSE;
            ref User32.INPUT input = ref inputs[0];
            User32.MOUSEINPUT mouseInput = default(User32.MOUSEINPUT);
            mouseInput.dx = x;
            mouseInput.dy = y;
            mouseInput.dwFlags = (User32.MOUSEEVENTF.MOUSEEVENTF_VIRTUALDESK | User32.MOUSEEVENTF.MOUSEEVENTF_MOVE | User32.MOUSEEVENTF.MOUSEEVENTF_ABSOLUTE);
            input.mi = mouseInput;
            User32.SendInput(1u, inputs, Marshal.SizeOf(typeof(User32.INPUT)));
        }

        public void Wheel(bool horizontal, int amount)
        {
            User32.INPUT[] inputs = new User32.INPUT[1];
            inputs[0].type = User32.INPUTTYPE.INPUT_MOUSE;
            ref User32.INPUT input = ref inputs[0];
            User32.MOUSEINPUT mouseInput = default(User32.MOUSEINPUT);
            User32.MOUSEEVENTF dwFlags;
            if (horizontal)
            {
                dwFlags = User32.MOUSEEVENTF.MOUSEEVENTF_HWHEEL;
            }
            else
            {
                dwFlags = User32.MOUSEEVENTF.MOUSEEVENTF_WHEEL;
            }
            mouseInput.mouseData = amount;
            mouseInput.dwFlags = dwFlags;
            input.mi = mouseInput;
            User32.SendInput(1u, inputs, Marshal.SizeOf(typeof(User32.INPUT)));
        }
    }
}

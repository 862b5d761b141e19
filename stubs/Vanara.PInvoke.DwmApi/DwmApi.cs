// Stand-in for the Vanara.PInvoke.DwmApi package (not served by NuGet here): the dwmapi.dll
// function GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the call reaches no Windows: that is the host's edge.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class DwmApi
    {
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_CLOAKED = 14
        }

        [DllImport("dwmapi.dll", ExactSpelling = true)]
        private static extern HRESULT DwmGetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, out uint pvAttribute, int cbAttribute);

        public static HRESULT DwmGetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, out uint pvAttribute)
        {
            return DwmGetWindowAttribute(hwnd, dwAttribute, out pvAttribute, sizeof(uint));
        }
    }
}

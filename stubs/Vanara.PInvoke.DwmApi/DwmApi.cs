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
            DWMWA_EXTENDED_FRAME_BOUNDS = 9,
            DWMWA_CLOAKED = 14
        }

        [DllImport("dwmapi.dll", ExactSpelling = true)]
        private static extern HRESULT DwmGetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, out uint pvAttribute, int cbAttribute);

        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute", ExactSpelling = true)]
        private static extern HRESULT DwmGetWindowAttributePtr(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, System.IntPtr pvAttribute, int cbAttribute);

        public static HRESULT DwmGetWindowAttribute<T>(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, out T pvAttribute) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            System.IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                HRESULT result = DwmGetWindowAttributePtr(hwnd, dwAttribute, buffer, size);
                pvAttribute = result.Succeeded ? Marshal.PtrToStructure<T>(buffer) : default;
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static HRESULT DwmGetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, out uint pvAttribute)
        {
            return DwmGetWindowAttribute(hwnd, dwAttribute, out pvAttribute, sizeof(uint));
        }
    }
}

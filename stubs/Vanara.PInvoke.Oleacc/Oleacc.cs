// Stand-in for the Vanara.PInvoke.Oleacc package (not served by NuGet here): the oleacc.dll function
// GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the call reaches no Windows: that is the host's edge.
using System.Runtime.InteropServices;
using Accessibility;

namespace Vanara.PInvoke
{
    public static partial class Oleacc
    {
        [DllImport("oleacc.dll")]
        public static extern HRESULT AccessibleObjectFromEvent(HWND hwnd, uint dwId, uint dwChildId, out IAccessible ppacc, [MarshalAs(UnmanagedType.Struct)] out object pvarChild);
    }
}

// Stand-in for the Vanara.PInvoke.Shell32 package (not served by NuGet here): the shell32.dll
// functions GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke
{
    public static partial class Shell32
    {
        /// <param name="nFolder">a CSIDL value (System.Environment.SpecialFolder has the same numbers)</param>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern HRESULT SHGetFolderPath(HWND hwndOwner, Environment.SpecialFolder nFolder, HTOKEN hToken, SHGFP dwFlags, StringBuilder pszPath);

        public enum SHGFP
        {
            SHGFP_TYPE_CURRENT = 0,
            SHGFP_TYPE_DEFAULT = 1,
        }
    }
}

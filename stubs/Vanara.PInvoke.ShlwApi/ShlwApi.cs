// Stand-in for the Vanara.PInvoke.ShlwApi package (not served by NuGet here): the shlwapi.dll
// association and indirect-string functions GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke
{
    public static partial class ShlwApi
    {
        private const string Lib = "shlwapi.dll";

        [DllImport(Lib, CharSet = CharSet.Unicode)]
        public static extern HRESULT AssocQueryString(ASSOCF flags, ASSOCSTR str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

        [DllImport(Lib, CharSet = CharSet.Unicode)]
        public static extern HRESULT SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, uint cchOutBuf, IntPtr ppvReserved);

        [Flags]
        public enum ASSOCF : uint
        {
            ASSOCF_NONE = 0,
        }

        public enum ASSOCSTR
        {
            ASSOCSTR_EXECUTABLE = 2,
            ASSOCSTR_DEFAULTICON = 15,
        }
    }
}

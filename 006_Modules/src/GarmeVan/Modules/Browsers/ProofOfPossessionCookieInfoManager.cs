using System;
using System.Runtime.InteropServices;

namespace GarmeVan.Modules.Browsers
{
    /// <summary>
    /// The single sign-on cookies Windows holds for a URL, read through its proof-of-possession cookie COM API.
    /// </summary>
    internal static class ProofOfPossessionCookieInfoManager
    {
        internal sealed class CookieInfo
        {
            public string Name;
            public string Data;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProofOfPossessionCookieInfo
        {
            public IntPtr name;
            public IntPtr data;
            public uint flags;
            public IntPtr p3pHeader;
        }

        [ComImport, Guid("CDAECE56-4EDF-43DF-B113-88E4556FA1BB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IProofOfPossessionCookieInfoManager
        {
            [PreserveSig]
            int GetCookieInfoForUri([MarshalAs(UnmanagedType.LPWStr)] string uri, out uint cookieInfoCount, out IntPtr cookieInfo);
        }

        [ComImport, Guid("A9927F85-A304-4390-8B23-A75F1C668600")]
        private class ProofOfPossessionCookieInfoManagerClass
        {
        }

        public static CookieInfo[] GetCookieInfoForUri(string uri)
        {
            var manager = (IProofOfPossessionCookieInfoManager)new ProofOfPossessionCookieInfoManagerClass();
            try
            {
                Marshal.ThrowExceptionForHR(manager.GetCookieInfoForUri(uri, out uint count, out IntPtr infos));
                var result = new CookieInfo[count];
                int size = Marshal.SizeOf<ProofOfPossessionCookieInfo>();
                for (int i = 0; i < count; i++)
                {
                    var info = Marshal.PtrToStructure<ProofOfPossessionCookieInfo>(infos + i * size);
                    result[i] = new CookieInfo { Name = Marshal.PtrToStringUni(info.name), Data = Marshal.PtrToStringUni(info.data) };
                    Marshal.FreeCoTaskMem(info.name);
                    Marshal.FreeCoTaskMem(info.data);
                    Marshal.FreeCoTaskMem(info.p3pHeader);
                }
                Marshal.FreeCoTaskMem(infos);
                return result;
            }
            finally
            {
                Marshal.ReleaseComObject(manager);
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// Declarations of the shell32.dll / shlwapi.dll functions and shell folder interfaces the
    /// library calls.
    /// </summary>
    public static partial class Shell32Lib
    {
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct PropertyKey
        {
            public Guid fmtid;
            public uint pid;
        }

        [Flags]
        public enum SHCOLSTATEF : uint
        {
            SHCOLSTATE_DEFAULT = 0x0,
            SHCOLSTATE_TYPE_STR = 0x1,
            SHCOLSTATE_TYPE_INT = 0x2,
            SHCOLSTATE_TYPE_DATE = 0x3,
            SHCOLSTATE_ONBYDEFAULT = 0x10,
            SHCOLSTATE_SLOW = 0x20,
            SHCOLSTATE_HIDDEN = 0x100
        }

        [Flags]
        public enum SFGAO : uint
        {
            SFGAO_FOLDER = 0x20000000,
            SFGAO_FILESYSTEM = 0x40000000
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct STRRETDATA
        {
            [FieldOffset(0)] public IntPtr pOleStr;
            [FieldOffset(0)] public uint uOffset;
        }

        [StructLayout(LayoutKind.Explicit, Size = 264)]
        public struct STRRET
        {
            [FieldOffset(0)] public uint uType;
            [FieldOffset(8)] public STRRETDATA data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ShellDetails
        {
            public int fmt;
            public int cxChar;
            public STRRET str;
        }

        [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellFolder
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes);
            void EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid);
            void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
            void GetAttributesOf(uint cidl, IntPtr apidl, ref SFGAO rgfInOut);
            void GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
            void GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);
            void SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
        }

        [ComImport, Guid("93F2F68C-1D1B-11D3-A30E-00C04F79ABD1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellFolder2
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes);
            void EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid);
            void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
            void GetAttributesOf(uint cidl, IntPtr apidl, ref SFGAO rgfInOut);
            void GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
            void GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);
            void SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
            void GetDefaultSearchGUID(out Guid pguid);
            void EnumSearches(out IntPtr ppenum);
            void GetDefaultColumn(uint dwRes, out uint pSort, out uint pDisplay);
            [PreserveSig] int GetDefaultColumnState(uint iColumn, out SHCOLSTATEF pcsFlags);
            [PreserveSig] int GetDetailsEx(IntPtr pidl, ref PropertyKey pscid, out object pv);
            [PreserveSig] int GetDetailsOf(IntPtr pidl, uint iColumn, out ShellDetails psd);
            [PreserveSig] int MapColumnToSCID(uint iColumn, out PropertyKey pscid);
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrRetToBuf(ref STRRET pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);
    }

    /// <summary>Well-known property set format ids.</summary>
    public static class k_FormatId
    {
        public static readonly Guid FMTID_PropertyStorage = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
        public static readonly Guid FMTID_SummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        public static readonly Guid FMTID_DocSummaryInformation = new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE");
        public static readonly Guid FMTID_UserDefinedProperties = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");
        public static readonly Guid FMTID_ImageSummaryInformation = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
        public static readonly Guid FMTID_AudioSummaryInformation = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
        public static readonly Guid FMTID_VideoSummaryInformation = new Guid("64440491-4C8B-11D1-8B70-080036B11A03");
        public static readonly Guid FMTID_MediaFileSummaryInformation = new Guid("64440492-4C8B-11D1-8B70-080036B11A03");
        public static readonly Guid FMTID_Music = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");
        public static readonly Guid FMTID_ImageProperties = new Guid("14B81DA1-0135-4D31-96D9-6CBFC9671A99");
    }
}

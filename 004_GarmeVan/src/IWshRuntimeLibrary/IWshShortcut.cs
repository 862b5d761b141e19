using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [TypeIdentifier]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }

        [DispId(1000)]
        string Arguments { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1000)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1000)] [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }

        [DispId(1003)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1003)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1003)] [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }

        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1005)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1005)] [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }

        [DispId(1006)]
        int WindowStyle { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1006)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1006)] [param: In] set; }

        [DispId(1007)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1007)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1007)] [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        void Save();
    }
}

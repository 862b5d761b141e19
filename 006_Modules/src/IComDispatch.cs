using System;
using System.Runtime.InteropServices;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

/// <summary>COM's IDispatch, through which a page's JavaScript function handed to a host object is called (ComInvoker).</summary>
[ComImport]
[Guid("00020400-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IComDispatch
{
    [PreserveSig]
    int GetTypeInfoCount(out uint count);

    [PreserveSig]
    int GetTypeInfo(uint index, uint lcid, out IntPtr typeInfo);

    [PreserveSig]
    int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] names, uint count, uint lcid, [Out] int[] dispIds);

    [PreserveSig]
    int Invoke(int dispIdMember, ref Guid riid, uint lcid, INVOKEKIND flags, ref DISPPARAMS dispParams, out object result, ref EXCEPINFO excepInfo, out uint argErr);
}

/*
 * Calls a script callback object through its dispatch interface with one argument, marshaling the
 * argument into a native VARIANT for the call and releasing it afterwards.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

internal static class ComInvoker
{
    [DllImport("oleaut32.dll", EntryPoint = "VariantClear", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int VariantClear(IntPtr pvarg);

    public static void InvokeJavascriptCallback(object callback, object argument)
    {
        Guid iidNull = default(Guid);
        // The buffer holds exactly one VARIANT, which is 24 bytes in a 64-bit process and 16 in a
        // 32-bit one.
        IntPtr intPtr = Marshal.AllocCoTaskMem(IntPtr.Size == 8 ? 24 : 16);
        Marshal.GetNativeVariantForObject(argument, intPtr);
        System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams = new System.Runtime.InteropServices.ComTypes.DISPPARAMS
        {
            cArgs = 1,
            cNamedArgs = 0,
            rgdispidNamedArgs = IntPtr.Zero,
            rgvarg = intPtr
        };
        try
        {
            System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo = default(System.Runtime.InteropServices.ComTypes.EXCEPINFO);
            ((IComDispatch)callback).Invoke(0, ref iidNull, 1024, System.Runtime.InteropServices.ComTypes.INVOKEKIND.INVOKE_FUNC, ref pDispParams, out var _, ref pExcepInfo, out var _);
        }
        finally
        {
            // VariantClear releases whatever the variant owns, such as a string or COM reference,
            // and must run before the buffer itself is freed.
            VariantClear(intPtr);
            Marshal.FreeCoTaskMem(intPtr);
        }
    }
}

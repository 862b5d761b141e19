using System;
using System.Runtime.InteropServices;

namespace Connection.Layer.Csharp.Lib.src.Model
{
    // Layout of the native Connection.Layer.C.Lib structure (not in the repo): the fields its callers need.
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public class RefundResult
    {
        [MarshalAs(UnmanagedType.Struct)]
        public TransactionResult responseBase;
        public int amount;
    }
}

/*
 * Mirrors a native close-session result in declaration order, so Marshal.PtrToStructure can copy
 * it from unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Connection.Layer.Csharp.Lib.src.Model
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CloseSessionResult
    {
        [MarshalAs(UnmanagedType.Struct)] 
        public TransactionResult responseBase;
        private int _closeSessionResult;
        /// <summary>
        /// ByValTStr with SizeConst 17 holds at most 16 characters plus terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string remoteTotals;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string localTotals;
        
        public int closeSessionResult
        {
            get => _closeSessionResult;
            set => _closeSessionResult = value;
        }
    }
}

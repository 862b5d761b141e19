using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    /// <summary>CriticalHandle class that treats IntPtr.Zero as an invalid handle.</summary>
    public class CriticalHandleNullIsInvalid : CriticalHandle
    {
        public static explicit operator IntPtr(CriticalHandleNullIsInvalid handle)
        {
            return handle.handle;
        }

        /// <summary>Create a new CriticalHandleNullIsInvalid object.</summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public CriticalHandleNullIsInvalid()
            : base(IntPtr.Zero)
        {
        }

        /// <summary>Create a new CriticalHandleNullIsInvalid object and assign the handle value.</summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public CriticalHandleNullIsInvalid(IntPtr handle)
            : base(handle)
        {
            if (handle == IntPtr.Zero || handle == Kernel32Lib.InvalidHandle)
                throw new ArgumentException("Invalid handle", "handle");
        }

        /// <summary>Returns the handle value.</summary>
        public IntPtr Handle
        {
            get { return handle; }
        }

        /// <summary>Whether handle is invalid.</summary>
        public override bool IsInvalid
        {
            get { return handle.ToInt32() == 0; }
        }

        /// <summary>Call CloseHandle.</summary>
        /// <returns>Whether the call to CloseHandle succeeded.</returns>
        protected override bool ReleaseHandle()
        {
            if (IsInvalid)
                return true;

            return Kernel32Lib.CloseHandle(handle);
        }
    }

}

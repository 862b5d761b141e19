/*
 * Stores and reads named secrets through the Windows LSA private-data API, using P/Invoke
 * declarations made here. Each public call opens an LSA policy handle with just the access right
 * it needs and copies the key, and the value if any, into counted Unicode strings in unmanaged
 * memory. It then makes the native call and releases everything in reverse order through nested
 * finally blocks. Every native status is converted to a Win32 error code, and any nonzero code,
 * including one from a cleanup call, is raised as a plain Exception carrying that number.
 */
using System;
using System.Runtime.InteropServices;

namespace GarmeVan.Service.Utils
{
    /// <summary>
    /// Simple C# LSA secure storage wrapper
    /// </summary>
    public sealed class LsaUtils
    {
        #region public and private methods

        /// <summary>
        /// Encrypts a string value into a byte block and stores it.
        /// Throws an exception on error.
        /// </summary>
        /// <param name="key">Key name to store. Key is stored as unicode.</param>
        /// <param name="value">Value to encrypt.</param>
        public static void StorePrivateData(string key, string value)
        {
            // The policy is opened first and closed last, so the handle outlives both strings
            // passed with it.
            var handle = GetLsaPolicy(LsaPolicyAccess.POLICY_CREATE_SECRET);

            try
            {
                var lKey = CreateLsaString(key);

                try
                {
                    // A null value becomes a zero-length string with no buffer, which is passed to
                    // the store call as it is.
                    var lData = CreateLsaString(value);

                    try
                    {
                        LsaStorePrivateData(handle, ref lKey, ref lData);
                    }
                    finally
                    {
                        LsaFreeString(lData);
                    }
                }
                finally
                {
                    LsaFreeString(lKey);
                }
            }
            finally
            {
                LsaClose(handle);
            }
        }

        public static string RetrievePrivateData(string key)
        {
            var handle = GetLsaPolicy(LsaPolicyAccess.POLICY_GET_PRIVATE_INFORMATION);

            try
            {
                var lKey = CreateLsaString(key);

                try
                {
                    // The returned pointer refers to memory LSA allocated; it is freed with
                    // LsaFreeMemory, not FreeHGlobal, after its text has been copied out.
                    var privateData = LsaRetrievePrivateData(handle, ref lKey);

                    try
                    {
                        // The return value is computed before the finally blocks run, so the
                        // managed copy survives the frees.
                        return ConvertLsaStringToString(privateData);
                    }
                    finally
                    {
                        LsaFreeMemory(privateData);
                    }
                }
                finally
                {
                    LsaFreeString(lKey);
                }
            }
            finally
            {
                LsaClose(handle);
            }
        }

        /// <summary>
        /// Field order mirrors the native counted Unicode string: both lengths are in bytes, and
        /// Buffer points at the characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LsaUnicodeString
        {
            public ushort Length;

            public ushort MaximumLength;

            public IntPtr Buffer;
        }

        /// <summary>
        /// Passed only to LsaOpenPolicy; every field, including the never-assigned ObjectName, is
        /// left zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LsaObjectAttributes
        {
            public int Length;

            public IntPtr RootDirectory;

            public readonly LsaUnicodeString ObjectName;

            public uint Attributes;

            public IntPtr SecurityDescriptor;

            public IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Policy access-mask bits; only POLICY_GET_PRIVATE_INFORMATION and POLICY_CREATE_SECRET
        /// are requested in this class, cast to uint for the native call.
        /// </summary>
        private enum LsaPolicyAccess : long
        {
            POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
            POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
            POLICY_TRUST_ADMIN = 0x00000008L,
            POLICY_CREATE_ACCOUNT = 0x00000010L,
            POLICY_CREATE_SECRET = 0x00000020L,
            POLICY_CREATE_PRIVILEGE = 0x00000040L,
            POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
            POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
            POLICY_SERVER_ADMIN = 0x00000400L,
            POLICY_LOOKUP_NAMES = 0x00000800L,
            POLICY_NOTIFICATION = 0x00001000L
        }

        [DllImport("advapi32.dll", EntryPoint = "LsaRetrievePrivateData", SetLastError = true)]
        private static extern uint LsaRetrievePrivateDataNative(IntPtr PolicyHandle, ref LsaUnicodeString KeyName,
            out IntPtr PrivateData);

        [DllImport("advapi32.dll", EntryPoint = "LsaStorePrivateData", SetLastError = true)]
        private static extern uint LsaStorePrivateDataNative(IntPtr policyHandle, ref LsaUnicodeString KeyName,
            ref LsaUnicodeString PrivateData);

        [DllImport("advapi32.dll", EntryPoint = "LsaOpenPolicy", SetLastError = true)]
        private static extern uint LsaOpenPolicy(ref LsaUnicodeString SystemName,
            ref LsaObjectAttributes ObjectAttributes, uint DesiredAccess, out IntPtr PolicyHandle);

        /// <summary>
        /// Maps an NTSTATUS from the other LSA calls to a Win32 error code, where zero means
        /// success; the wrappers below throw on anything else.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LsaNtStatusToWinError", SetLastError = true)]
        private static extern uint LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll", EntryPoint = "LsaClose", SetLastError = true)]
        private static extern uint LsaCloseNative(IntPtr policyHandle);

        [DllImport("advapi32.dll", EntryPoint = "LsaFreeMemory", SetLastError = true)]
        private static extern uint LsaFreeMemoryNative(IntPtr buffer);

        private static void LsaFreeMemory(IntPtr Buffer)
        {
            var ret = LsaNtStatusToWinError(LsaFreeMemoryNative(Buffer));

            if (ret != 0)
                throw new Exception($"Lsa Free memory operation failed: {ret}");
        }

        private static IntPtr LsaRetrievePrivateData(IntPtr policyHandle, ref LsaUnicodeString KeyName)
        {
            var ret = LsaNtStatusToWinError(LsaRetrievePrivateDataNative(policyHandle, ref KeyName, out var privateData));

            if (ret != 0)
                throw new Exception($"RetrievePrivateData failed: {ret}");

            return privateData;
        }

        private static void LsaStorePrivateData(IntPtr policyHandle, ref LsaUnicodeString KeyName,
            ref LsaUnicodeString PrivateData)
        {
            var ret = LsaNtStatusToWinError(LsaStorePrivateDataNative(policyHandle, ref KeyName, ref PrivateData));

            if (ret != 0)
                throw new Exception($"StorePrivateData failed: {ret}");
        }

        private static IntPtr GetLsaPolicy(LsaPolicyAccess access)
        {
            // An empty system name with no buffer is passed as the server, together with all-zero
            // object attributes.
            LsaUnicodeString lsaServer;
            lsaServer.Buffer = IntPtr.Zero;
            lsaServer.Length = 0;
            lsaServer.MaximumLength = 0;

            var objectAttributes = new LsaObjectAttributes
            {
                Length = 0,
                RootDirectory = IntPtr.Zero,
                Attributes = 0,
                SecurityDescriptor = IntPtr.Zero,
                SecurityQualityOfService = IntPtr.Zero
            };

            // The access mask is the single right the caller needs, for example 0x20 when storing
            // a secret.
            var ret = LsaNtStatusToWinError(LsaOpenPolicy(ref lsaServer, ref objectAttributes, (uint)access, out var handle));

            if (ret != 0)
                throw new Exception($"Open LSA Policy failed: {ret}");

            return handle;
        }

        private static void LsaClose(IntPtr ObjectHandle)
        {
            var ret = LsaNtStatusToWinError(LsaCloseNative(ObjectHandle));

            if (ret != 0)
                throw new Exception($"Lsa Close failed: {ret}");
        }

        /// <summary>
        /// Builds a counted string over a copy of s in unmanaged memory. For "abc", Length is 6
        /// bytes and MaximumLength is 8, which counts the terminator that StringToHGlobalUni
        /// writes. Both values are byte counts cast to ushort, so they hold only for strings of up
        /// to 32766 characters. The caller must release the buffer with LsaFreeString.
        /// </summary>
        private static LsaUnicodeString CreateLsaString(string s)
        {
            LsaUnicodeString lus;

            // Null yields an empty struct with no allocation, which LsaFreeString then skips.
            if (s == null)
            {
                lus.Buffer = IntPtr.Zero;
                lus.Length = 0;
                lus.MaximumLength = 0;
                return lus;
            }

            lus.Buffer = Marshal.StringToHGlobalUni(s);
            lus.Length = (ushort)(s.Length * 2);
            lus.MaximumLength = (ushort)((s.Length + 1) * 2);

            return lus;
        }

        private static void LsaFreeString(LsaUnicodeString lus)
        {
            if (lus.Buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(lus.Buffer);
        }

        private static string ConvertLsaStringToString(IntPtr lsaString)
        {
            var lus = (LsaUnicodeString)Marshal.PtrToStructure(lsaString, typeof(LsaUnicodeString));
            // Length is in bytes, so it is halved to get the character count (6 bytes read as 3
            // chars), and no terminator is relied on.
            return Marshal.PtrToStringUni(lus.Buffer, lus.Length / 2);
        }

        #endregion
    }
}

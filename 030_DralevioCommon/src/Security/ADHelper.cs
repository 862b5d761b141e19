/*
 * Wraps Windows network management calls for domain queries: finding a domain controller's name,
 * listing user account names on a server, and testing credentials by trying to open an access
 * token. Buffers returned by the API are freed in finally blocks after their contents are copied
 * into managed strings, and a nonzero status is raised as Win32Exception.
 */
using Dralevio.Common.Win32Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

using NetApi32Lib = Dralevio.Common.Win32Api.NetApi32Lib;

namespace Dralevio.Common.Security
{
    public static class ADHelper
    {
        #region GetDomainControllerName()
        /// <summary>
        /// Method GetDomainControllerName()
        /// Returns the name of the processing Domain controller
        /// </summary>
        public static string GetDomainControllerName(string domainName)
        {
            IntPtr domainInfoPtr;
            // A null server name makes the call run on the local computer.
            int result = NetApi32Lib.NetGetDCName(null, domainName, out domainInfoPtr);
            if (result != NetApi32Lib.NERR_Success)
            {
                throw new Win32Exception(result);
            }

            try
            {
                string dcName = Marshal.PtrToStringUni(domainInfoPtr);
                if (!String.IsNullOrEmpty(dcName))
                {
                    // The name comes back with leading backslashes, so "\\DC01" becomes "DC01".
                    dcName = dcName.TrimStart('\\');
                }

                return dcName;
            }
            finally
            {
                NetApi32Lib.NetApiBufferFree(domainInfoPtr);
            }
        }
        #endregion
        #region GetUserNames
        public static IEnumerable<string> GetUserNames(string serverName)
        {
            int entriesRead;
            int totalEntries;
            int resumeHandle;
            IntPtr buffer;
            // Requests level 0 records, which carry only the account name, in a single call; only
            // the entriesRead records in the buffer are returned, which can be fewer than
            // totalEntries because resumeHandle is never passed back.
            int result =
                NetApi32Lib.NetUserEnum(
                    serverName,
                    0,
                    2,
                    out buffer,
                    -1,
                    out entriesRead,
                    out totalEntries,
                    out resumeHandle);

            if (result != NetApi32Lib.NERR_Success)
            {
                throw new Win32Exception(result);
            }

            try
            {
                List<string> userNameList = new List<string>(entriesRead);
                IntPtr userInfoPtr = buffer;
                for (int i = 0; i < entriesRead; i++)
                {
                    NetApi32Lib.USER_INFO_0 userInfo = (NetApi32Lib.USER_INFO_0)
                        Marshal.PtrToStructure(userInfoPtr, typeof(NetApi32Lib.USER_INFO_0));

                    userNameList.Add(userInfo.UserName);
                    // Records lie back to back, so the pointer advances by one struct size per
                    // entry.
                    userInfoPtr += Marshal.SizeOf(typeof(NetApi32Lib.USER_INFO_0));
                }


                return userNameList;
            }
            finally
            {
                NetApi32Lib.NetApiBufferFree(buffer);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when a token can be opened for the credentials; any exception gives
        /// false, and a token that was opened is disposed.
        /// </summary>
        public static bool CheckUser(string userName, string domainName, string password)
        {
            k_AccessToken token = null;
            try
            {
                token = k_AccessToken.OpenForUser(userName, domainName, password);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (token != null)
                {
                    token.Dispose();
                }
            }
        }
    }
}

/*
 * Reads, adds and removes HTTP Server API configuration records for SSL certificate bindings and
 * URL reservations through P/Invoke calls. Each public operation builds a native record from
 * managed arguments. It then opens a Session for the duration of the call and passes through
 * either ModifyServiceConfig (delete, then optionally set) or GetAllServiceConfigs (query by an
 * advancing token until no items remain). Native blocks created for SSL records belong to the
 * helper that made them and are released by FreeSslConfigSet in a finally block. Query results are
 * copied out of the temporary native buffer before it is freed, so the returned SslCertificateInfo
 * and UrlReservationInfo objects hold only managed data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.HttpApiLib;
using static Dralevio.Common.Win32Api.Kernel32Lib;

namespace Dralevio.Common.Tools
{
    public static class HttpApiHelper
    {
        /// <summary>
        /// Derived from the format by cutting its last four characters, "{0})", which leaves
        /// "D:(A;;GX;;;"; GetSecurityIdentifier searches for this text to find where the SID
        /// begins. Reading the const here works despite its later declaration, because a const is
        /// fixed at compile time.
        /// </summary>
        private static readonly string SecurityDescriptorPrefix = SecurityDescriptorFormat.Substring(0, SecurityDescriptorFormat.Length - 4);
        /// <summary>
        /// SDDL template for a URL reservation: a DACL with one allow entry granting generic
        /// execute (GX) to the SID substituted for {0}.
        /// </summary>
        private const string SecurityDescriptorFormat = "D:(A;;GX;;;{0})";

        /// <summary>
        /// Each helper wraps its native calls in this disposable, so HttpInitialize and
        /// HttpTerminate stay paired even when a call throws.
        /// </summary>
        private static IDisposable StartSession(HTTPAPI_VERSION version, InitFlag initFlag = InitFlag.HTTP_INITIALIZE_CONFIG)
        {
            return new Session(version, initFlag);
        }

        /// <summary>
        /// Uses the two-call pattern: the first call passes no buffer and only reports the needed
        /// size through queryResultLength. Any other result than ERROR_INSUFFICIENT_BUFFER is
        /// returned unchanged with outputConfigInfo left at default. That includes
        /// ERROR_NO_MORE_ITEMS at the end of an enumeration.
        /// </summary>
        private static int QueryServiceConfig<TConfigInfo>(HTTP_SERVICE_CONFIG_ID configId, IntPtr inputQueryPtr, int inputQuerySize, out TConfigInfo outputConfigInfo)
        {
            outputConfigInfo = default;

            var result = HttpQueryServiceConfiguration(IntPtr.Zero, configId, inputQueryPtr, inputQuerySize, IntPtr.Zero, 0, out var queryResultLength, IntPtr.Zero);
            if (result != ERROR_INSUFFICIENT_BUFFER)
            {
                return result;
            }

            // This buffer lives only until the finally block, so anything in the marshaled struct
            // that still points into it must be copied before returning.
            var queryResultPtr = Marshal.AllocHGlobal(queryResultLength);
            try
            {
                ZeroMemory(queryResultPtr, queryResultLength);
                result = HttpQueryServiceConfiguration(IntPtr.Zero, configId, inputQueryPtr, inputQuerySize,
                    queryResultPtr, queryResultLength, out queryResultLength, IntPtr.Zero);

                if (result == 0)
                {
                    // PtrToStructure turns string fields into managed strings, but pointer fields
                    // such as pIpPort and pSslHash still reference queryResultPtr. That is why SSL
                    // records are deep-copied next, and why the caller must later release them
                    // with FreeSslConfigSet.
                    outputConfigInfo = (TConfigInfo)Marshal.PtrToStructure(queryResultPtr, typeof(TConfigInfo));
                    if (outputConfigInfo is HTTP_SERVICE_CONFIG_SSL_SET sslSet)
                    {
                        outputConfigInfo = (TConfigInfo)(object)CopySslConfigSet(sslSet);
                    }
                }

                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(queryResultPtr);
            }
        }

        /// <summary>
        /// Copies the address block (sizeof sockaddr bytes) and the SslHashLength-byte certificate
        /// hash into new HGlobal blocks and repoints the struct at them. The struct is passed by
        /// value, so the returned copy carries the new pointers while the argument still points
        /// into the query buffer.
        /// </summary>
        private static HTTP_SERVICE_CONFIG_SSL_SET CopySslConfigSet(HTTP_SERVICE_CONFIG_SSL_SET configSet)
        {
            var addrBytes = new byte[Marshal.SizeOf(typeof(sockaddr))];
            Marshal.Copy(configSet.KeyDesc.pIpPort, addrBytes, 0, addrBytes.Length);
            var hashBytes = new byte[configSet.ParamDesc.SslHashLength];
            Marshal.Copy(configSet.ParamDesc.pSslHash, hashBytes, 0, hashBytes.Length);

            configSet.KeyDesc.pIpPort = Marshal.AllocHGlobal(addrBytes.Length);
            Marshal.Copy(addrBytes, 0, configSet.KeyDesc.pIpPort, addrBytes.Length);
            configSet.ParamDesc.pSslHash = Marshal.AllocHGlobal(hashBytes.Length);
            Marshal.Copy(hashBytes, 0, configSet.ParamDesc.pSslHash, hashBytes.Length);
            return configSet;
        }

        /// <summary>
        /// inputQuery is held as one interface reference, so IncrementToken changes the same object
        /// that StructureToPtr re-marshals at the top of each pass; this advances the query token.
        /// The loop stops at ERROR_NO_MORE_ITEMS. Any other non-zero result throws HttpApiException
        /// and the partial list is discarded.
        /// </summary>
        private static List<TConfigInfo> GetAllServiceConfigs<TConfigInfo>(HTTP_SERVICE_CONFIG_ID configId, IInputQuery inputQuery)
        {
            var inputQuerySize = Marshal.SizeOf(inputQuery.GetType());
            var inputQueryPtr = Marshal.AllocHGlobal(inputQuerySize);

            using (StartSession(new HTTPAPI_VERSION(1, 0)))
            {
                try
                {
                    var results = new List<TConfigInfo>();
                    while (true)
                    {
                        Marshal.StructureToPtr(inputQuery, inputQueryPtr, false);
                        var result = QueryServiceConfig<TConfigInfo>(configId, inputQueryPtr, inputQuerySize, out var outputConfigInfo);
                        if (result == ERROR_NO_MORE_ITEMS)
                        {
                            break;
                        }
                        if (result != 0)
                        {
                            throw new HttpApiException(result, "HttpQueryServiceConfiguration failed. Error = " + result);
                        }

                        results.Add(outputConfigInfo);
                        inputQuery.IncrementToken();
                    }

                    return results;
                }
                finally
                {
                    Marshal.FreeHGlobal(inputQueryPtr);
                }
            }
        }

        /// <summary>
        /// Always deletes the record with the same key first. With replace true, the delete result
        /// is ignored, so a missing record is fine, and only a failing set throws. With replace
        /// false, success or ERROR_FILE_NOT_FOUND both count as removed and any other code throws.
        /// </summary>
        private static void ModifyServiceConfig(HTTP_SERVICE_CONFIG_ID configId, object configInfo, bool replace)
        {
            var configInfoSize = Marshal.SizeOf(configInfo);
            var configInfoPtr = Marshal.AllocHGlobal(configInfoSize);

            using (StartSession(new HTTPAPI_VERSION(1, 0)))
            {
                try
                {
                    Marshal.StructureToPtr(configInfo, configInfoPtr, false);
                    var result = HttpDeleteServiceConfiguration(IntPtr.Zero, configId, configInfoPtr, configInfoSize, IntPtr.Zero);
                    if (replace)
                    {
                        result = HttpSetServiceConfiguration(IntPtr.Zero, configId, configInfoPtr, configInfoSize, IntPtr.Zero);
                        if (result != 0)
                        {
                            throw new HttpApiException(result, "HttpSetServiceConfiguration failed. Error = " + result);
                        }
                    }
                    else
                    {
                        switch (result)
                        {
                            case 0:
                            case ERROR_FILE_NOT_FOUND:
                                //delete is successful, or object does not exist
                                break;
                            default:
                                throw new HttpApiException(result, "HttpDeleteServiceConfiguration failed. Error = " + result);
                        }
                    }
                }
                finally
                {
                    // DestroyStructure releases the native copies StructureToPtr made for
                    // marshaled fields such as strings; raw IntPtr fields are not touched, so SSL
                    // address and hash blocks stay with the caller to free.
                    Marshal.DestroyStructure(configInfoPtr, configInfo.GetType());
                    Marshal.FreeHGlobal(configInfoPtr);
                }
            }
        }

        /// <summary>
        /// Builds a zeroed sockaddr_in or sockaddr_in6 layout in HGlobal memory that the caller
        /// must free. It holds the family at offset 0 and the port in network byte order at offset
        /// 2. The address bytes go at offset 4 for IPv4, or at 8 for IPv6, after the four-byte flow
        /// info. IPv6 needs at least 28 bytes, so the size is raised when sockaddr is smaller.
        /// </summary>
        private static IntPtr BuildSockaddr(short family, int port, IPAddress address)
        {
            var size = Marshal.SizeOf(typeof(sockaddr));
            var isV6 = family == (short)System.Net.Sockets.AddressFamily.InterNetworkV6;
            if (isV6)
            {
                size = Math.Max(size, 28); // sizeof(sockaddr_in6)
            }
            var ptr = Marshal.AllocHGlobal(size);
            //https://msdn.microsoft.com/en-us/library/windows/desktop/aa490002.aspx

            ZeroMemory(ptr, size);
            Marshal.WriteInt16(ptr, family);
            // Example: port 443 is 0x01BB; on a little-endian host HostToNetworkOrder gives
            // 0xBB01, which WriteInt16 stores as the bytes 01 BB, the big-endian order sockets
            // use.
            var ushortPort = (ushort)IPAddress.HostToNetworkOrder((short)port);
            Marshal.WriteInt16(ptr, 2, (short)ushortPort);
            var ipBytes = address.GetAddressBytes();
            var ipPtr = IncIntPtr(ptr, isV6 ? 8 : 4);
            Marshal.Copy(ipBytes, 0, ipPtr, ipBytes.Length);
            return ptr;
        }

        /// <summary>
        /// Allocates two native blocks, the address and the certificate hash, which
        /// FreeSslConfigSet releases. With a null hash, pSslHash stays IntPtr.Zero and
        /// SslHashLength stays zero, which is how RemoveSslCertificate can pass no hash. The
        /// remaining parameters are set to zero or empty values.
        /// </summary>
        private static HTTP_SERVICE_CONFIG_SSL_SET CreateSslConfigSet(IPAddress address, int port, byte[] certificateHash, string certificateStoreName, Guid appId)
        {
            var configSet = new HTTP_SERVICE_CONFIG_SSL_SET
            {
                KeyDesc = {pIpPort = BuildSockaddr((short)address.AddressFamily, port, address)},
            };

            if (certificateHash != null)
            {
                configSet.ParamDesc.pSslHash = Marshal.AllocHGlobal(certificateHash.Length);
                Marshal.Copy(certificateHash, 0, configSet.ParamDesc.pSslHash, certificateHash.Length);
                configSet.ParamDesc.SslHashLength = certificateHash.Length;
            }

            configSet.ParamDesc.AppId = appId;
            configSet.ParamDesc.pSslCertStoreName = certificateStoreName;
            configSet.ParamDesc.RevocationFreshnessTime = 0;
            configSet.ParamDesc.RevocationUrlRetrievalTimeout = 0;
            configSet.ParamDesc.pSslCtlIdentifier = "";
            configSet.ParamDesc.pSslCtlStoreName = "";
            configSet.ParamDesc.Flags = 0;
            configSet.ParamDesc.CertCheckMode = 0;

            return configSet;
        }

        /// <summary>
        /// Frees the two blocks made by CreateSslConfigSet or CopySslConfigSet; FreeHGlobal does
        /// nothing for IntPtr.Zero, so a record without a hash needs no special case.
        /// </summary>
        private static void FreeSslConfigSet(HTTP_SERVICE_CONFIG_SSL_SET sslStruct)
        {
            Marshal.FreeHGlobal(sslStruct.KeyDesc.pIpPort);
            Marshal.FreeHGlobal(sslStruct.ParamDesc.pSslHash);
        }

        /// <summary>
        /// Reads a deep-copied record back: the port at offset 2 is converted from network order,
        /// and the four bytes at offset 4 become an IPv4 address. ReadInt32 and
        /// BitConverter.GetBytes both use machine byte order, so the bytes come out as stored. The
        /// hash goes into a managed array so the native blocks can be freed afterwards.
        /// </summary>
        private static SslCertificateInfo CreateSslCertificateInfo(HTTP_SERVICE_CONFIG_SSL_SET configSet)
        {
            var port = (ushort)IPAddress.NetworkToHostOrder(Marshal.ReadInt16(configSet.KeyDesc.pIpPort, 2));
            var addrBytes = BitConverter.GetBytes(Marshal.ReadInt32(configSet.KeyDesc.pIpPort, 4));
            var address = new IPAddress(addrBytes.Take(4).ToArray());

            var appId = configSet.ParamDesc.AppId;
            var certStoreName = configSet.ParamDesc.pSslCertStoreName;

            var certHash = new byte[configSet.ParamDesc.SslHashLength];
            Marshal.Copy(configSet.ParamDesc.pSslHash, certHash, 0, certHash.Length);

            return new SslCertificateInfo(address, port, certHash, certStoreName, appId);
        }

        //http://support.microsoft.com/kb/817778
        //https://msdn.microsoft.com/en-us/library/windows/desktop/cc307985.aspx - Example C Program: Adding an SSL Certificate Configuration Record

        private static IntPtr IncIntPtr(IntPtr ptr, int count) => IntPtr.Add(ptr, count);

        /// <summary>
        /// Requires an address and a hash; any existing binding with the same address and port key
        /// is deleted and then set anew. The native blocks are freed even when ModifyServiceConfig
        /// throws.
        /// </summary>
        public static void SetSslCertificate(IPAddress address, int port, byte[] certificateHash, string certificateStoreName, Guid appId)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (certificateHash == null) throw new ArgumentNullException("certificateHash");

            var configSet = CreateSslConfigSet(address, port, certificateHash, certificateStoreName, appId);

            try
            {
                ModifyServiceConfig(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo, configSet, true);
            }
            finally
            {
                FreeSslConfigSet(configSet);
            }
        }

        public static void SetSslCertificate(SslCertificateInfo info)
        {
            SetSslCertificate(info.Address, info.Port, info.CertificateHash, info.CertificateStoreName, info.AppId);
        }

        /// <summary>
        /// Only the address is checked; the hash may be null because the delete is keyed by KeyDesc
        /// (address and port), and a binding that does not exist is not an error.
        /// </summary>
        public static void RemoveSslCertificate(IPAddress address, int port, byte[] certificateHash, string certificateStoreName, Guid appId)
        {
            if (address == null) throw new ArgumentNullException("address");

            var configSet = CreateSslConfigSet(address, port, certificateHash, certificateStoreName, appId);

            try
            {
                ModifyServiceConfig(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo, configSet, false);
            }
            finally
            {
                FreeSslConfigSet(configSet);
            }
        }

        public static void RemoveSslCertificate(SslCertificateInfo info)
        {
            RemoveSslCertificate(info.Address, info.Port, info.CertificateHash, info.CertificateStoreName, info.AppId);
        }

        /// <summary>
        /// Each deep-copied record is converted and then freed; ToList forces this before
        /// returning, so no native blocks stay tied to a lazy sequence.
        /// </summary>
        public static IEnumerable<SslCertificateInfo> GetSslCertificates()
        {
            var configQuery = new HTTP_SERVICE_CONFIG_SSL_QUERY { QueryDesc = HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext };
            return GetAllServiceConfigs<HTTP_SERVICE_CONFIG_SSL_SET>(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo, configQuery).Select(s =>
            {
                try
                {
                    return CreateSslCertificateInfo(s);
                }
                finally
                {
                    FreeSslConfigSet(s);
                }
            }).ToList();
        }

        //https://support.microsoft.com/kb/926457
        //https://support.microsoft.com/kb/969222
        //http://support.microsoft.com/en-us/kb/933430/ru

        private static HTTP_SERVICE_CONFIG_URLACL_SET CreateUrlReservationSet(string urlPrefix, SecurityIdentifier accountSid)
        {
            // Example: SID S-1-5-21-1-2-3-1001 gives "D:(A;;GX;;;S-1-5-21-1-2-3-1001)". A null SID
            // leaves the descriptor null, and the key then holds only the URL prefix.
            var urlAclSddl = accountSid == null ? null : string.Format(SecurityDescriptorFormat, accountSid);
            return new HTTP_SERVICE_CONFIG_URLACL_SET
            {
                KeyDesc = { UrlPrefix = urlPrefix },
                ParamDesc = { StringSecurityDescriptor = urlAclSddl, },
            };
        }

        /// <summary>
        /// Inverse of the format above: finds the first "D:(A;;GX;;;", takes the text up to the
        /// next ')' and parses it as a SID, so "D:(A;;GX;;;S-1-5-32-545)" yields S-1-5-32-545. A
        /// descriptor of any other shape gives null rather than an exception, as does a SID string
        /// that fails to parse; that failure is traced as a warning.
        /// </summary>
        private static SecurityIdentifier GetSecurityIdentifier(string sddl)
        {
            if (string.IsNullOrWhiteSpace(sddl))
            {
                return null;
            }

            var start = sddl.IndexOf(SecurityDescriptorPrefix);
            if (start == -1)
            {
                return null;
            }
            start += SecurityDescriptorPrefix.Length;

            var finish = sddl.IndexOf(')', start);
            if (finish == -1)
            {
                return null;
            }

            var sid = sddl.Substring(start, finish - start);
            try
            {
                return new SecurityIdentifier(sid);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(e.ToString());
                return null;
            }
        }

        private static UrlReservationInfo CreateUrlReservationInfo(HTTP_SERVICE_CONFIG_URLACL_SET configSet)
        {
            var urlPrefix = configSet.KeyDesc.UrlPrefix;

            var accountSid = GetSecurityIdentifier(configSet.ParamDesc.StringSecurityDescriptor);
            return new UrlReservationInfo(urlPrefix, accountSid);
        }

        public static void SetUrlReservation(string urlPrefix, string accountName)
        {
            // Translate resolves the account name to its SID; a name that cannot be mapped throws
            // before any configuration is touched.
            var accountSid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            SetUrlReservation(urlPrefix, accountSid);
        }

        public static void SetUrlReservation(string urlPrefix, SecurityIdentifier accountSid)
        {
            var param = CreateUrlReservationSet(urlPrefix, accountSid);
            ModifyServiceConfig(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, param, true);
        }

        public static void SetUrlReservation(UrlReservationInfo info)
        {
            SetUrlReservation(info.UrlPrefix, info.AccountSid);
        }

        public static void RemoveUrlReservation(string urlPrefix, string accountName)
        {
            var accountSid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            RemoveUrlReservation(urlPrefix, accountSid);
        }

        public static void RemoveUrlReservation(string urlPrefix, SecurityIdentifier accountSid)
        {
            var param = CreateUrlReservationSet(urlPrefix, accountSid);
            ModifyServiceConfig(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, param, false);
        }

        public static void RemoveUrlReservation(UrlReservationInfo info)
        {
            RemoveUrlReservation(info.UrlPrefix, info.AccountSid);
        }

        /// <summary>
        /// URL ACL records need no deep copy because their fields marshal as managed strings;
        /// ToList runs the whole query, inside its session, before returning.
        /// </summary>
        public static IEnumerable<UrlReservationInfo> GetUrlReservations()
        {
            var configQuery = new HTTP_SERVICE_CONFIG_URLACL_QUERY { QueryDesc = HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext };
            return GetAllServiceConfigs<HTTP_SERVICE_CONFIG_URLACL_SET>(HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, configQuery).Select(CreateUrlReservationInfo).ToList();
        }

        #region Private Classes

        /// <summary>
        /// Pairs HttpInitialize in the constructor with HttpTerminate in Dispose; a failed
        /// initialize throws, so no session object exists to dispose.
        /// </summary>
        private class Session : IDisposable
        {
            public Session(HTTPAPI_VERSION version, InitFlag initFlag = InitFlag.HTTP_INITIALIZE_CONFIG)
            {
                var result = HttpInitialize(version, initFlag, IntPtr.Zero);
                if (result != 0)
                {
                    throw new HttpApiException(result, "HttpInitialize failed.  Error = " + result);
                }
            }

            private void Terminate()
            {
                // Terminates with HTTP_INITIALIZE_CONFIG whatever flag the constructor got;
                // StartSession is only called here with its default, which is that same flag.
                var result = HttpTerminate(InitFlag.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (result != 0)
                {
                    throw new HttpApiException(result, "HttpTerminate failed.  Error = " + result);
                }
            }

            /// <summary>
            /// Terminate errors are only traced, so Dispose does not throw out of a using block and
            /// does not replace an exception already in flight.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Terminate();
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(e.ToString());
                }
            }
        }

        #endregion
    }
}

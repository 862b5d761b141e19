/*
 * Reads and edits the discretionary access control list of a Windows service. SetAccess fetches
 * the current descriptor with QueryServiceObjectSecurity and rebuilds its DACL with one changed
 * entry. It then serializes the whole descriptor and writes it back with SetServiceObjectSecurity.
 * GetAccessString fetches the descriptor and converts it to SDDL text. Each native call opens its
 * own ServiceController for the service handle, and no descriptor is cached between calls.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using GarmeVan.Service;

internal sealed class ServiceSecurity
{
    /// <summary>
    /// The service name is re-read from the service control manager on every call.
    /// </summary>
    private readonly string _serviceName;

    public ServiceSecurity(string serviceName)
    {
        this._serviceName = serviceName;
    }

    public void SetAccess(AccessControlType accessControlType, SecurityIdentifier identity, ServiceAccessRights rights)
    {
        // query existing settings
        var sd = new RawSecurityDescriptor(DoGetServiceSecurity(this._serviceName), 0);
        // Only DACL information was requested, so this descriptor carries just the DACL part.
        var dacl = sd.DiscretionaryAcl;

        // manipulate
        var da = new DiscretionaryAcl(false, false, dacl);
        // SetAccess replaces any existing entry of the same type for this identity instead of
        // adding a second one. The rights enum is cast to the raw access mask, and no inheritance
        // flags are set.
        da.SetAccess(accessControlType,
                     identity,
                     (int)rights,
                     InheritanceFlags.None,
                     PropagationFlags.None);

        // finally update settings
        var daclBytes = new byte[da.BinaryLength];
        // The edited ACL is serialized and rewrapped as a RawAcl, because
        // RawSecurityDescriptor.DiscretionaryAcl takes a RawAcl.
        da.GetBinaryForm(daclBytes, 0);
        sd.DiscretionaryAcl = new RawAcl(daclBytes, 0);

        var securityDescriptorBytes = new byte[sd.BinaryLength];
        sd.GetBinaryForm(securityDescriptorBytes, 0);

        // The write also passes only the DACL flag, so the owner and group are not touched.
        DoSetServiceSecurity(this._serviceName, securityDescriptorBytes);
    }

    public string GetAccessString()
    {
        // query existing settings
        var sd = new RawSecurityDescriptor(DoGetServiceSecurity(this._serviceName), 0);
        var arr = new byte[sd.BinaryLength];
        sd.GetBinaryForm(arr, 0);

        // Converts a freshly queried descriptor into SDDL text that covers only its DACL.
        return DoGetSecurityDescriptorFormat(DoGetServiceSecurity(this._serviceName));
    }

    private static byte[] DoGetServiceSecurity(string serviceName)
    {
        byte[] securityDescriptor;

        // DangerousGetHandle does not add a reference, so sc must stay alive until the native call
        // returns; the using block guarantees this.
        using (var sc = new ServiceController(serviceName))
        {
            var sds = default(Vanara.PInvoke.AdvApi32.SafePSECURITY_DESCRIPTOR);
            // On failure, the last Win32 error is raised as a Win32Exception.
            if (!Vanara.PInvoke.AdvApi32.QueryServiceObjectSecurity((Vanara.PInvoke.AdvApi32.SC_HANDLE)sc.ServiceHandle.DangerousGetHandle(),
                                                                    Vanara.PInvoke.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, ref sds))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // The native descriptor is released once its bytes are copied into managed memory.
            using (sds)
            {
                securityDescriptor = sds.GetBinaryForm();
            }
        }

        return securityDescriptor;
    }

    private static string DoGetSecurityDescriptorFormat(byte[] data)
    {
        string str;
        // The conversion needs the descriptor in unmanaged memory. The finally block frees that
        // memory even if the conversion throws.
        var pnt = Marshal.AllocHGlobal(data.Length);
        try
        {
            Marshal.Copy(data, 0, pnt, data.Length);
            str = Vanara.PInvoke.AdvApi32.ConvertSecurityDescriptorToStringSecurityDescriptor(new Vanara.PInvoke.PSECURITY_DESCRIPTOR(pnt),
                                                                                              Vanara.PInvoke.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
        }
        finally
        {
            Marshal.FreeHGlobal(pnt);
        }

        return str;
    }

    private static void DoSetServiceSecurity(string serviceName, byte[] sddlDescriptor)
    {
        using (var sc = new ServiceController(serviceName))
        {
            // The bytes are copied into unmanaged memory for the native call and freed in finally
            // whether or not it succeeds.
            var securityDescriptorHandle = Marshal.AllocHGlobal(sddlDescriptor.Length);
            try
            {
                // copy
                Marshal.Copy(sddlDescriptor, 0, securityDescriptorHandle, sddlDescriptor.Length);

                var securityDescriptor = new Vanara.PInvoke.PSECURITY_DESCRIPTOR(securityDescriptorHandle);
                if (!Vanara.PInvoke.AdvApi32.SetServiceObjectSecurity((Vanara.PInvoke.AdvApi32.SC_HANDLE)sc.ServiceHandle.DangerousGetHandle(),
                                                                      Vanara.PInvoke.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                                                                      securityDescriptor)) throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                Marshal.FreeHGlobal(securityDescriptorHandle);
            }
        }
    }
}

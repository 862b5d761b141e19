/*
 * Installs a process-wide ServicePointManager callback that accepts every server certificate, and
 * clears it again on Dispose.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Dralevio.Common.Components;

/// <summary>
/// Server certificate validation callback
/// </summary>
internal sealed class TrustAllCertificatesComponent : IComponent, IServiceLocator, IDisposable
{
    private bool initializationDone;

    /// <summary>
    /// Initialize instance
    /// </summary>
    public void Initialize(IServiceLocator caller, object options)
    {
        // Any callback already set causes a throw, so this component never chains onto or replaces
        // another one.
        if (ServicePointManager.ServerCertificateValidationCallback != null)
        {
            throw new Exception("ServerCertificateValidationCallback already defined");
        }
        ServicePointManager.ServerCertificateValidationCallback += delegate (object sender,
                X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return true;
            };
        initializationDone = true;
    }

    public object FindService(Type type)
    {
        // This component offers no services to callers.
        return null;
    }

    public void Dispose()
    {
        // The flag keeps Dispose from clearing a callback it did not install, and makes repeated
        // Dispose calls do nothing.
        if (initializationDone)
        {
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
        initializationDone = false;
    }
     
}

/*
 * Declares RPC contracts for handling certificate errors: a service creates stores and clears
 * shared state, and each store holds its own ignore switch and trusted hosts and resolves single
 * certificate errors asynchronously.
 */
using System;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
    [RPC("garmeVan.browsers.certificateErrors")]
    public interface ICertificateErrors
    {
        [RPC(CacheType.DefaultAllow)]
        ICertificateErrorsStore CreateStore();

        [RPC(CacheType.DefaultAllow)]
        void Clear();
    }

    /// <summary>
    /// A store is aware of its RPC lifetime and is disposable, so whoever creates one through
    /// CreateStore must release it.
    /// </summary>
    [RPC("garmeVan.browsers.certificateErrors.store")]
    public interface ICertificateErrorsStore: IRPCLifeTimeAwareInstance, IDisposable
    {
        [RPC(CacheType.DefaultAllow)] void Clear();
        [RPC(CacheType.DefaultAllow)] void Destroy();
        [RPC(CacheType.DefaultAllow)] void CancelPendingRequests();
        /// <summary>
        /// true will ignore all certificate errors, false will not ignore any certificate errors
        /// </summary>
        [RPC(CacheType.DefaultAllow)] bool IgnoreCertificateErrors { get; set; }
        [RPC(CacheType.DefaultAllow)] string[] TrustedHosts { get; set; }
        /// <summary>
        /// The forEdge flag mirrors the one used for Edge error pages in the browser helper.
        /// </summary>
        [RPC(CacheType.DefaultAllow)] Task<string> HandleCertificateErrorAsync(string url, string certificateError, bool forEdge);
    }
}

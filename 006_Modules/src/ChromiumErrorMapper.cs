/*
 * Translates WebView2 navigation error statuses into the module's ChromiumErrorCode values through
 * a fixed static lookup table, so callers work with one code set.
 */
using System.Collections.Generic;
using Microsoft.Web.WebView2.Core;
using GarmeVan.Modules.Contracts.Browsers;

internal sealed class ChromiumErrorMapper
{
    /// <summary>
    /// Several statuses share a code. ServerUnreachable and CannotConnect both give
    /// ConnectionFailed, ConnectionAborted and OperationCanceled both give Aborted, and Unknown and
    /// UnexpectedError both give Unexpected. The table is filled once at type initialization and is
    /// only read afterwards.
    /// </summary>
    private static readonly Dictionary<CoreWebView2WebErrorStatus, ChromiumErrorCode> ErrorCodeMap = new()
    {
        [CoreWebView2WebErrorStatus.Unknown] = ChromiumErrorCode.Unexpected,
        [CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect] = ChromiumErrorCode.CertificateCommonNameInvalid,
        [CoreWebView2WebErrorStatus.CertificateExpired] = ChromiumErrorCode.CertificateDateInvalid,
        [CoreWebView2WebErrorStatus.ClientCertificateContainsErrors] = ChromiumErrorCode.CertificateAuthorityInvalid,
        [CoreWebView2WebErrorStatus.CertificateRevoked] = ChromiumErrorCode.CertificateRevoked,
        [CoreWebView2WebErrorStatus.CertificateIsInvalid] = ChromiumErrorCode.CertificateInvalid,
        [CoreWebView2WebErrorStatus.ServerUnreachable] = ChromiumErrorCode.ConnectionFailed,
        [CoreWebView2WebErrorStatus.Timeout] = ChromiumErrorCode.ConnectionTimedOut,
        [CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse] = ChromiumErrorCode.InvalidHttpResponse,
        [CoreWebView2WebErrorStatus.ConnectionAborted] = ChromiumErrorCode.Aborted,
        [CoreWebView2WebErrorStatus.ConnectionReset] = ChromiumErrorCode.ConnectionReset,
        [CoreWebView2WebErrorStatus.Disconnected] = ChromiumErrorCode.ConnectionClosed,
        [CoreWebView2WebErrorStatus.CannotConnect] = ChromiumErrorCode.ConnectionFailed,
        [CoreWebView2WebErrorStatus.HostNameNotResolved] = ChromiumErrorCode.NameNotResolved,
        [CoreWebView2WebErrorStatus.OperationCanceled] = ChromiumErrorCode.Aborted,
        [CoreWebView2WebErrorStatus.RedirectFailed] = ChromiumErrorCode.TooManyRedirects,
        [CoreWebView2WebErrorStatus.UnexpectedError] = ChromiumErrorCode.Unexpected,
        [CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired] = ChromiumErrorCode.InvalidAuthCredentials,
        [CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired] = ChromiumErrorCode.ProxyAuthRequested
    };

    public static ChromiumErrorCode ToChromiumErrorCode(CoreWebView2WebErrorStatus status)
    {
        // Any status missing from the table falls back to Unexpected instead of throwing, so the
        // result is always a defined code. For example, Timeout gives ConnectionTimedOut, while an
        // unlisted status gives Unexpected.
        return ErrorCodeMap.TryGetValue(status, out var code)
            ? code
            :
            ChromiumErrorCode.Unexpected;
    }
}

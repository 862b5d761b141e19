namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>Chromium's network error codes (net_error_list) that navigation failures report.</summary>
    public enum ChromiumErrorCode
    {
        Aborted = -3,
        Unexpected = -9,
        AccessDenied = -10,
        ConnectionClosed = -100,
        ConnectionReset = -101,
        ConnectionFailed = -104,
        NameNotResolved = -105,
        ConnectionTimedOut = -118,
        ProxyAuthRequested = -127,
        CertificateCommonNameInvalid = -200,
        CertificateDateInvalid = -201,
        CertificateAuthorityInvalid = -202,
        CertificateRevoked = -206,
        CertificateInvalid = -207,
        TooManyRedirects = -310,
        InvalidAuthCredentials = -338,
        InvalidHttpResponse = -370,
    }
}

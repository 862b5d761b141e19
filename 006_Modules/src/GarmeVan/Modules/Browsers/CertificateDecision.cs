/// <summary>The user's answer to a certificate error (CertificateErrorHandler, CertificateErrorsStore).</summary>
public enum CertificateDecision
{
    Allowed,
    Forbidden,
    Cancelled,
    SkipCertificateError
}

internal enum CertificateDecision
{
    Allowed,
    Forbidden,
    Cancelled,
    SkipCertificateError
}

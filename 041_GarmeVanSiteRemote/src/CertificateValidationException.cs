using System;

namespace GarmeVan.SiteRemote
{
    /// <summary>
    /// The remote server's certificate failed validation and certificate errors were not to be ignored.
    /// </summary>
    public class CertificateValidationException : Exception
    {
        public CertificateValidationException(string message) : base(message)
        {
        }
    }
}

using System;
using System.Net;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Liste von SSL-Zertifikatszuordnungen
    /// </summary>
    public class SslCertificateInfo
    {
        /// <summary>
        /// Network Interface
        /// </summary>
        public IPAddress Address { get; private set; }

        /// <summary>
        /// Netzwerkport
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Anwendungs-ID
        /// </summary>
        public Guid AppId { get; private set; }

        /// <summary>
        /// Fingerabdruck des Zertifikats
        /// </summary>
        /// <remarks>Die Fingerabdrücke auf der Windows-Kommandozeile werden mit Leerzeichen dargestellt, die in der Eigenschaft nicht vorhanden sind</remarks>
        public byte[] CertificateHash { get; private set; }

        /// <summary>
        /// Lokalisierung im Speicher
        /// </summary>
        public string CertificateStoreName { get; private set; }

        /// <summary>
        /// Erzeugt eine leere Instanz. Die Eigenschaft CertificateHash hat dann den Wert <code>null</code>
        /// </summary>
        public SslCertificateInfo() { }

        /// <summary>
        /// Erzeugt eine teilinitialisierte Instanz, die in einer Ausschlussliste verwendet werden kann.
        /// </summary>
        /// <param name="address">IP Adresse</param>
        /// <param name="port">Port</param>
        /// <remarks>Im Prinzip kann die Instanz genauso zum Erzeugen einer Ressource genutzt werden, nur dass dann das Zertifikat <code>null</code> ist und die HTTP API dies nicht zu schätzen weiß.</remarks>
        public SslCertificateInfo(IPAddress address, int port)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            Port = port;
            Address = address;
            CertificateStoreName = String.Empty;
        }
        /// <summary>
        /// Erzeugt eine voll initialisierte Instanz eines SSL-Zertifikats
        /// </summary>
        /// <param name="address">IP-Adresse</param>
        /// <param name="port">Port</param>
        /// <param name="certificateHash">Zertifikathash</param>
        /// <param name="certificateStoreName">der Storename</param>
        /// <param name="appId">die zuständige Applikations-ID</param>
        public SslCertificateInfo(IPAddress address, int port, byte[] certificateHash, string certificateStoreName, Guid appId)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            Port = port;
            Address = address;
            CertificateStoreName = certificateStoreName;
            AppId = appId;
            CertificateHash = certificateHash;
        }
    }
}

using System;
using System.Security.Principal;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Repräsentiert einen UrlReservation Eintrag
    /// </summary>
    public class UrlReservationInfo
    {
        /// <summary>
        /// Erzeugt eine Instanz von <see cref="UrlReservationInfo"/>
        /// </summary>
        /// <param name="urlPrefix">die Anwendungsadresse bestehend aus Protokoll, Rechner, Port und Verzeichnis</param>
        /// <param name="accountSid">die SID des Benutzerkontos</param>
        public UrlReservationInfo(string urlPrefix, SecurityIdentifier accountSid)
        {
            if (urlPrefix == null)
                throw new ArgumentNullException("urlPrefix");
            UrlPrefix = urlPrefix;
            AccountSid = accountSid;
        }


        /// <summary>
        /// Die Anwendungsadresse bestehend aus Protokoll, Rechner, Port und Verzeichnis
        /// </summary>
        public String UrlPrefix { get; private set; }

        /// <summary>
        /// Die SID des Benutzerkontos
        /// </summary>
        public SecurityIdentifier AccountSid { get; private set; }

        /// <summary>
        /// Der Name des Benutzerkontos
        /// </summary>
        public string AccountName
        {
            get
            {
                if (AccountSid == null)
                    return null;
                return AccountSid.Translate(typeof(NTAccount)).Value;
            }
        }
    }
}

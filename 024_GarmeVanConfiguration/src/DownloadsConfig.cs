namespace GarmeVan.Configuration
{
    /// <summary>
    /// Konfiguration für den globalen Download-Ordner
    /// </summary>
    public class DownloadsConfig
    {
        /// <summary>
        /// Gibt die <see cref="DownloadFileActionConfig"/>s an, die Ausführungen für bestimmte Dateiendungen regulieren.
        /// </summary>
        public DownloadFileActionConfig[] DownloadFileActions { get; set; }

        /// <summary>
        /// Gibt den absoluten Pfad des Download-Ordners an. Existiert dieser nicht, wird er angelegt.
        /// </summary>
        public string DownloadFolder { get; set; }

        /// <summary>
        /// Gibt an, ob der globale Download-Ordner aktiviert ist.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gibt die maximale Dateigröße in Bytes an, die heruntergeladen wird.
        /// </summary>
        public long MaxSizeInBytes { get; set; }

        /// <summary>
        /// Gibt eine Liste von <see cref="UrlFilter"/> für erlaubte URLs an.
        /// </summary>
        public UrlFilter[] PermittedUrls { get; set; }

        /// <summary>
        /// Gibt an, ob die URLs (<see cref="PermittedUrls"/>) beachtet werden sollen.
        /// </summary>
        public bool RestrictToPermittedUrls { get; set; }

        /// <summary>
        /// Gibt an, ob der FileManager statt dem DownloadManager verwendet werden soll.
        /// </summary>
        public bool? UseFileManagerInsteadDownloadManager { get; set; }

        /// <summary>
        /// Gibt an, ob die Dateigröße beachtet werden soll. (<see cref="MaxSizeInBytes"/>)
        /// </summary>
        public bool UseMaxSizeInBytes { get; set; }
    }
}

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Gibt die Zuordnung zwischen Dateiendung und Ausführung an.
    /// </summary>
    public class DownloadFileActionConfig
    {
        /// <summary>
        /// Gibt die <see cref="DownloadActionType"/> für diese Dateiendung an.
        /// </summary>
        public DownloadActionType ActionType { get; set; }

        /// <summary>
        /// Gibt einen Standardwert an, ob die Datei automatisch ausgeführt werden soll.
        /// </summary>
        public bool AutoExecute { get; set; }

        /// <summary>
        /// Gibt die Argumente für <see cref="CustomApplicationPath"/> für diese Dateiendung an.
        /// </summary>
        public string CustomApplicationArguments { get; set; }

        /// <summary>
        /// Gibt den Pfad der Applikation an die für diese Dateiendung genutzt werden soll.
        /// </summary>
        public string CustomApplicationPath { get; set; }

        /// <summary>
        /// Gibt die Erweiterung der Datei an für die eine <see cref="DownloadActionType"/> angegeben werden soll.
        /// </summary>
        public string Extension { get; set; }
    }
}

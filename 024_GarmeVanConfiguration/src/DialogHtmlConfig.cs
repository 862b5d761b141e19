namespace GarmeVan.Configuration
{
    /// <summary>
    /// Definiert das Standard-Aussehen des Dialog-Controls bei einer Dialogerstellung.
    /// </summary>
    public class DialogHtmlConfig
    {
        public DialogHtmlConfig()
        {
            this.BindToSession = GarmeVanResources.garmevan;
            this.Title = string.Empty;
        }

        /// <summary>
        /// Hiermit kann die vom Dialog aufgerufene Seite so konfiguriert werden, dass deren Referenzen (z.B. geöffnete Tabs) beim Dialog-Close
        /// korrekt aufgelöst wird.
        /// </summary>
        public string BindToSession { get; set; }

        /// <summary>
        /// Ermöglicht das direkte Schließen des Dialogs über das X in der Titelleiste.
        /// </summary>
        public bool Closable { get; set; }

        /// <summary>
        /// Der Dialog braucht Focus.
        /// </summary>
        public bool Focusable { get; set; }

        /// <summary>
        /// Höhe in Pixel, in dem der untere Bereich des Dialogcontrols angezeigt wird.
        /// </summary>
        public long? Height { get; set; }

        /// <summary>
        /// Blendet den NonClientarea des Dialogs aus.
        /// </summary>
        public bool HideHeader { get; set; }

        /// <summary>
        /// Versteckt zukünftig den NonClientarea des Dialogs, aber er ist für globale Hotkeys, innerhalb der Webseite noch sichtbar.
        /// </summary>
        public bool HideNonClientArea { get; set; }

        /// <summary>
        /// Erzeugt einen zusätzlichen Eintrag in der Taskleiste.
        /// </summary>
        public bool KeepInTaskbar { get; set; }

        /// <summary>
        /// Linke Position in Pixel, bezogen auf die linke Bildschirmkante.
        /// </summary>
        public long? Left { get; set; }

        /// <summary>
        /// Der Dialog lässt sich durch den Anwender maximieren.
        /// </summary>
        public bool Maximizable { get; set; }

        /// <summary>
        /// Ermöglicht die Miniaturansicht.
        /// </summary>
        public bool Minimizable { get; set; }

        /// <summary>
        /// Erlaubt dem Anwender die Größe des Dialogs zu verändern.
        /// </summary>
        public bool Resizable { get; set; }

        /// <summary>
        /// Der in der Titlebar angezeigte Titel.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Obere Position in Pixel, bezogen auf die obere Bildschirmkante.
        /// </summary>
        public long? Top { get; set; }

        /// <summary>
        /// Der Dialog wird über alle Anwendungen angezeigt.
        /// </summary>
        public bool TopMost { get; set; }

        /// <summary>
        /// Die zu öffnende Web-Seite
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Breite in Pixel, in dem der untere Bereich des Dialogcontrols angezeigt wird.
        /// </summary>
        public long? Width { get; set; }
    }
}

using System;

namespace GarmeVan.Configuration
{
    public class DebugConfig
    {
        /// <summary>
        /// Erstellt bei einem Prozessabsturz einen Process Dump.
        /// </summary>
        public bool CreateProcessDumpOnFailure { get; set; }

        /// <summary>
        /// Deaktiviert die GPU, so kann es zu Darstellungsproblemen auf allen Browser-Elementen kommen.
        /// </summary>
        public bool DisableGpu { get; set; }

        /// <summary>
        /// Deaktiviert den Ping der Laufzeit-Scripts in GarmeVan Script.
        /// </summary>
        public bool DisableRuntimeScriptPing { get; set; }

        /// <summary>
        /// Erlaubt es, die Laufzeit-Scripts in GarmeVan.Script über einen Browser auf http://localhost:2445 oder im Config.Setup zu debuggen.
        /// </summary>
        public bool EnableRuntimeScriptRemoteDebugging { get; set; }

        /// <summary>
        /// Beim Start wird mit dem Laufzeit-Script-Debugging automatisch der Debugger und Inspector geöffnet.
        /// </summary>
        public bool InspectBreakRuntimeScript { get; set; }

        /// <summary>
        /// Beim Start wird mit dem Laufzeit-Script-Debugging automatisch der Inspector im Hintergrund geöffnet.
        /// </summary>
        public bool InspectRuntimeScript { get; set; }

        /// <summary>
        /// Loggt alle aufgerufenen Adressen zwischen Browser und Idenitty Provider in die SWDebug.txt.
        /// </summary>
        public bool LogBrowserSso { get; set; }

        /// <summary>
        /// Loggt GarmeVan-Electron-Ausgaben in die Log-Datei.
        /// </summary>
        public bool LogElectron { get; set; }

        /// <summary>
        /// Loggt Vorschläge für Textvervollständigungen des virtuellen Keyboards in die SWDebug.txt.
        /// </summary>
        public bool LogVirtualKeyboardSuggestions { get; set; }

        /// <summary>
        /// Loggt WebPage-Automation-Aufrufe in die SWLauncherConnect.log.
        /// </summary>
        public bool LogWebPageAutomation { get; set; }

        /// <summary>
        /// Loggt die Console-Ausgaben einer GarmeVan-Seite in die SWDebug.txt.
        /// </summary>
        public bool LogWebViewConsoleMessages { get; set; }

        /// <summary>
        /// Loggt in die SWDebug.txt, wenn die Z-Order der Fenster angepasst wird.
        /// </summary>
        public bool LogZOrderChanges { get; set; }

        /// <summary>
        /// Zeigt die erweiterten Optionen wie About-Infos, Dump-Erstellung, Reboot- oder Fenster-Optionen im Debug-Fenster an.
        /// </summary>
        public bool ShowAdvancedOptionsInDebugWindow { get; set; }

        /// <summary>
        /// Aktiviert über die STRG + F12 Tasten das Debug-Fenster.
        /// </summary>
        public bool ShowDebugWindow { get; set; }

        /// <summary>
        /// Markiert die Bereiche, in denen die GarmeVan-Funktion "Eingaben blockieren" aktiv ist.
        /// </summary>
        public bool ShowRestrictedInputAreas { get; set; }
    }
}

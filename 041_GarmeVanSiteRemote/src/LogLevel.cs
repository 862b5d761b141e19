namespace GarmeVan.SiteRemote;

/// <summary>
/// Protokollierungsstufen
/// </summary>
public enum LogLevel : short
{
    /// <summary>
    /// Nachrichten aller Eregnisstufen.
    /// </summary>
    All = -1,

    /// <summary>
    /// Rauschen-Stufe, wird nur von einigen Komponenten erzeugt.
    /// </summary>
    Noise = 0,


    /// <summary>
    /// Debugmeldungen.
    /// </summary>
    Debug = 10,


    /// <summary>
    /// Meldungen.
    /// </summary>
    Notification = 20,


    /// <summary>
    /// Warnungen.
    /// </summary>
    Warning = 30,


    /// <summary>
    /// Fehler.
    /// </summary>
    Error = 40,
    
    
    /// <summary>
    /// Fatale Fehler.
    /// </summary>
    FatalError = 50
}

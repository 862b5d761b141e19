using System;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Methoden für interne Überwachung von GarmeVan-Anwendungen.
/// </summary>
public interface IAppTrackerService
{
    /// <summary>
    /// Kommuniziert einem System- oder Benutzerereignis.
    /// </summary>
    /// <param name="appOrUserName">Name der GarmeVan-Anwendung bzw. von Benutzerereignissen Anmeldename des gegenwärtig angemeldeten Windows-Benutzers, dem das Benutzerereignis zugeordnet werden soll.</param>
    /// <param name="systemActivityEvent">Das Systemereignis.</param>
    /// <returns></returns>
    Task NotifyEventAsync(string appOrUserName, ActivityEvent systemActivityEvent);

    /// <summary>
    /// Kommuniziert, dass GarmeVan-Applikation <paramref name="appName"/> gestartet ist.
    /// </summary>
    /// <param name="appName">Name der  Anwendung.</param>
    /// <returns></returns>
    Task NotifyStartedAsync(string appName);

    /// <summary>
    /// Kommuniziert, dass GarmeVan-Applikation <paramref name="appName"/> geschlossen wurde.
    /// </summary>
    /// <param name="appName">Name der Anwendung.</param>
    /// <returns></returns>
    Task NotifyClosedAsync(string appName);

    /// <summary>
    /// Kommuniziert, dass sich GarmeVan-Applikation <paramref name="appName"/> im Leerlauf befindet.
    /// </summary>
    /// <remarks>
    /// Dieser Aufruf dient der Implementierung der Leerlaufalarme im <see cref="SKSite.IdleDetectionAlarm"/>-Objekts.
    /// </remarks>
    /// <param name="appName">Name der Anwendung.</param>
    /// <param name="delayInSeconds">Zeitdauer des Leerlaufs in Sekunden.</param>
    /// <returns></returns>
    Task NotifyIdleAsync(string appName, int delayInSeconds);

    /// <summary>
    /// Kommuniziert, dass GarmeVan-Applikation <paramref name="appName"/> aus dem Leerlauf erwacht ist.
    /// </summary>
    /// <remarks>
    /// Dieser Aufruf dient der Implementierung der Leerlaufalarme im <see cref="SKSite.IdleDetectionAlarm"/>-Objekts.
    /// </remarks>
    /// <param name="appName">Name der Anwendung.</param>
    /// <returns></returns>
    Task NotifyIdleResumedAsync(string appName);

    /// <summary>
    /// Notifies the application crashed event.
    /// </summary>
    /// <param name="appName">Name der Anwendung.</param>
    /// <param name="crashDate">Datum und Uhrzeit zu der die Anwendung abgestürzt ist.</param>
    /// <returns></returns>
    Task NotifyCrashedAsync(string appName, DateTime crashDate);
}

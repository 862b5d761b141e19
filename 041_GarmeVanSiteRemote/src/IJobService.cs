using System.Collections.Generic;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Methoden für Aufgaben-Überwachung von GarmeVan.
/// </summary>
public interface IJobService
{
    /// <summary>
    /// Ruft die Auftrage für den GarmeVan-Client ab.
    /// </summary>
    /// <remarks>
    /// Jobs annullieren für Kommandozeilentools
    /// </remarks>
    /// <returns></returns>
    public IEnumerable<Job> PollGarmeVanJob();

    /// <summary>
    /// Übermittelt die Rückgabewerte/, nach erfolgreich gelaufenem an GarmeVan-Script an den Monitor Server.
    /// </summary>
    /// <remarks>
    /// Jobs Rückgabewerten übermitteln
    /// </remarks>
    /// <param name="jobId">Id des Aufgabe.</param>
    /// <param name="result">Rückgabewerte des abgearbeiteten Job.</param>
    /// <returns></returns>
    public bool SendJobResult(string jobId, Dictionary<string, string> result);

    /// <summary>
    /// Übermittelt ein Fehlerwert/, nach erfolgreich gelaufenem an GarmeVan-Script an den Monitor Server.
    /// </summary>
    /// <remarks>
    /// Jobs Errorcodes übermitteln
    /// </remarks>
    /// <param name="jobId"></param>
    /// <param name="exitCode"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool SendJobError(string jobId, int exitCode, string message);

}

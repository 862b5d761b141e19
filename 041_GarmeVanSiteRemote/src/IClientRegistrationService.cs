using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Methodsn zur Registrierung von GarmeVan-Clients am GarmeVan Monitor.
/// </summary>
public interface IClientRegistrationService
{
    /// <summary>
    /// Liefert den Status der automatischen Registrierung.
    /// </summary>
    /// <returns></returns>
    Task<AutoRegistrationStatus> GetAutoRegistrationStatusAsync();

    /// <summary>
    /// Registriert den GarmeVan-Client beim GarmeVan Monitor.
    /// </summary>
    /// <param name="input">Enthält die Registrierungsdaten wie Benutzername und Passwort.</param>
    /// <param name="replaceIfNameExists">Gibt an, ob bereits vorhandener Name am zuständigen Monitorserver überschrieben werden soll.</param>
    /// <returns>Liefert das Ergebnis des Registrierungsvorgangs.</returns>
    Task<RegisterResult> RegisterAsync(RegistrationInput input,
                                              bool replaceIfNameExists);


    /// <summary>
    /// Liefert die Registrierungsdaten.
    /// </summary>
    /// <returns></returns>
    Task<RegistrationData> GetRegistrationDataAsync();

    /// <summary>
    /// Liefert die Registrierungsdaten bei Abbruch.
    /// </summary>
    /// <param name="cancellationToken">Token gibt den Abbuch der Methode an.</param>
    /// <returns></returns>
    Task<RegistrationData> GetRegistrationDataAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Entfernt die Registrierung des Clients am GarmeVan Monitor Server.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<UnregisterResult> UnregisterAsync(UnregistrationInput input);

    /// <summary>
    /// Sets the validate server certificate.
    /// </summary>
    /// <param name="ValidateServerCertificate">gibt an ob Serverzertifikat geprüft werden soll oder nicht</param>
    /// <remarks>
    /// Dies betrifft den Einsatz selbstsignierter SSL-Zertifikate im .NET-Umfeld
    /// </remarks>
    Task SetValidateServerCertificateAsync(bool ValidateServerCertificate);
}

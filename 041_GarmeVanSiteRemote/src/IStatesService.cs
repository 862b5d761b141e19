using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

/// <summary>
/// Methoden des GarmeVan Remote-Client-Services und des GarmeVan Monitor Servers.
/// </summary>
public interface IStatesService
{
    /// <summary>
    /// Wartet bis die Verbindung zum GarmeVan Monitor Server besteht
    /// </summary>
    /// <returns>Gibt den Zustand der Verbindung zurück.</returns>
    /// <remarks>
    /// Diese Methode kann verwendet werden, nachdem die Registrierung per <see cref="IClientRegistrationService.RegisterAsync"/>
    /// abgeschlossen wurde.
    /// </remarks>
    public Task<ConnectionToServerState> WhenConnectionToServerCompleted();
}

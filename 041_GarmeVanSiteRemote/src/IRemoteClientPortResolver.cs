namespace GarmeVan.SiteRemote;

/// <summary>
/// Portnummern abrufen für den Site-Remote-Agent.
/// </summary>
public interface IRemoteClientPortResolver
{
    int Port { get; }
} 

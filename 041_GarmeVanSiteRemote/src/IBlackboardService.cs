namespace GarmeVan.SiteRemote;

/// <summary>
/// Stellt das Blackboard Service für Zwischenablage von Informationen.
/// </summary>
public interface IBlackboardService
{
    BlackboardEntry[] GetAll(string keySearchPattern);

    void Remove(string key);

    void Set(string key, object value);

    bool TryGet(string key, out BlackboardEntry result);
}

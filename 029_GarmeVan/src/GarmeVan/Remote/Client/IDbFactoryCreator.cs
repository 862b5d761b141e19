namespace GarmeVan.Remote.Client
{
    /// <summary>Database factory creation service of the machines (registered in the global service table; no member is called).</summary>
    public interface IDbFactoryCreator
    {
    }

    public sealed class DbFactoryCreator : IDbFactoryCreator
    {
    }
}

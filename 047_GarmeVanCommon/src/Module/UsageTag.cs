namespace GarmeVan.Common.Module
{
    /// <summary>Log facilities of the shell controllers.</summary>
    public static class UsageTag
    {
        public const string ExplorerController = nameof(ExplorerController);
    }
}

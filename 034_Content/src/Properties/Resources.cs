namespace GarmeVan.Properties
{
    /// <summary>Strongly typed access to Resources.resx.</summary>
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("GarmeVan.Properties.Resources", typeof(Resources).Assembly);

        internal static string ContentServiceName => resourceManager.GetString(nameof(ContentServiceName));
    }
}

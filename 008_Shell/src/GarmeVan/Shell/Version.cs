namespace GarmeVan.Shell
{
    /// <summary>The product version this shell logs at start.</summary>
    internal static class Version
    {
        public static string Code => typeof(Version).Assembly.GetName().Version.ToString();
    }
}

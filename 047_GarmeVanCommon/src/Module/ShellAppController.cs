namespace GarmeVan.Common.Module
{
    internal static class ShellAppController
    {
        /// <summary>Name of the shared window thread that owns the shell windows (custom shell, UI suppressor).</summary>
        public const string SharedWindowDispatcherName = "GarmeVan.Shell.WindowDispatcher";
    }
}

namespace GarmeVan.Windows
{
    public static class WindowNativeConstants
    {
        // The shared dispatcher thread that owns the WinEvent hooks of WindowObserver.
        public const string ThreadDispatcherName = "GarmeVan.Windows.WindowObserver";
    }
}

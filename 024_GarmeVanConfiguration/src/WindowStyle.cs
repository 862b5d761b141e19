namespace GarmeVan.Configuration
{
    /// <summary>
    /// Window styles; the default value 0 is Hidden, and Normal is 3.
    /// </summary>
    public enum WindowStyle
    {
        Hidden,
        Maximized,
        Minimized,
        Normal
    }
}

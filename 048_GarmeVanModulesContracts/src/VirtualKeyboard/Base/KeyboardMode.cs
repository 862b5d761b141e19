namespace GarmeVan.VirtualKeyboard
{
    /// <summary>The key set the virtual keyboard shows.</summary>
    public enum KeyboardMode
    {
        Default,
        Numeric,
        TouchAndHardware,
    }
}

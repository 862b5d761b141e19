namespace GarmeVan.Plugin.Tinkerforge
{
    /// <summary>A bricklet kind, by the device identifier its bindings report.</summary>
    public enum DeviceType
    {
    }
}

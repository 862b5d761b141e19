namespace GarmeVan.Configuration
{
    public enum PingType
    {
        Auto,
        MessageLoop,
        None,
        GarmeVan
    }
}

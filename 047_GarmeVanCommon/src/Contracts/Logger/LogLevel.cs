namespace GarmeVan.Common.Contracts.Logger
{
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 10,
        Info = 20,
        Warning = 30,
        Error = 40,
        ShouldNotHappen = 50
    }
}

namespace GarmeVan.Common
{
    public enum StartStopStates
    {
        Stopped,
        Starting,
        Started,
        Stopping,
        Error,
        None,
        Ready
    }

    public enum LockType
    {
        Read,
        UpgradeableRead,
        Write
    }
}

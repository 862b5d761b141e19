namespace GarmeVan.Common
{
    public enum StartStopStates
    {
        None,
        Starting,
        Started,
        Ready,
        Stopping,
        Stopped,
        Error
    }

    public enum LockType
    {
        Read,
        UpgradeableRead,
        Write
    }
}

using Dralevio.Longinus.Client.Net;

/// <summary>
/// Session events waiting to be sent by SessionEventDataSource (the oldest dropped beyond the capacity given).
/// </summary>
public sealed class SessionEventStorage : ClientStorageBase<k_SessionEventInfo>
{
    public SessionEventStorage(int maxCapacity)
        : base(maxCapacity)
    {
    }
}

/// <summary>
/// Represents the state of a pending update.
/// </summary>
internal enum UpdateState
{
    WaitingForPendingUpdateToFinish = 0,
    PendingUpdateDetected,
    NoPendingUpdateDetected,
    PendingUpdateFinished
}

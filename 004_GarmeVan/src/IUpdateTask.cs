internal interface IUpdateTask
{
    bool CheckPending();

    object Payload { get; }

    void ResetState();

}

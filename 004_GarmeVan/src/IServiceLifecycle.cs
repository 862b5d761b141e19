internal interface IServiceLifecycle
{
    /// <summary>
    /// Called when this component should start operating.
    /// </summary>
    void OnServiceStarting();

    /// <summary>
    /// Called when this component should stop operating.
    /// </summary>
    void OnServiceStopping();
}

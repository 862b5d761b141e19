/// <summary>
/// Provides a handler to a state of a pending update.
/// </summary>
internal delegate void UpdateStateHandler(UpdateState state);

/// <summary>
/// Represents an item with an associated payload.
/// </summary>
/// <typeparam name="T">The type of the item.</typeparam>
internal interface IUpdateStep<T> :
    IUpdateTask,
    ICompletable
{
    T Payload { get; }
}

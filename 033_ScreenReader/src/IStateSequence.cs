/// <summary>
/// An IItemProvider that also yields a typed IStateEnumerator of T from GetEnumerator.
/// </summary>
internal interface IStateSequence<T> : IItemProvider
{
    IStateEnumerator<T> GetEnumerator();
}

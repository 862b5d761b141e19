/// <summary>
/// Combines IStateItem and IResettable, hiding the untyped object Value behind a typed T Value.
/// </summary>
internal interface IStateEnumerator<T> : IStateItem, IResettable
{
    new T Value { get; }
}

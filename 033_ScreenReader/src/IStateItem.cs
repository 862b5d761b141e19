/// <summary>
/// Contract for an item that reports validity, exposes an untyped Value and can Advance.
/// </summary>
internal interface IStateItem
{
    bool IsValid();

    object Value { get; }

    void Advance();
}

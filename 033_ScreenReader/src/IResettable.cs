/// <summary>
/// Contract exposing a single parameterless Reset method for implementers to define.
/// </summary>
internal interface IResettable
{
    void Reset();
}

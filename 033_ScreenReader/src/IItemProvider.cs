/// <summary>
/// Contract for types that hand out an IStateItem through GetItem.
/// </summary>
internal interface IItemProvider
{
    IStateItem GetItem();
}

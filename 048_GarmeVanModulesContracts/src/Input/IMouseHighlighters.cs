/*
 * Factory for mouse highlights, where color defaults to "red" and scale defaults to 1.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.mouse.highlighters")]
    public interface IMouseHighlighters
    {
        [RPC]
        IMouseHighlight Create(string color = "red", float scale = 1);
    }
}

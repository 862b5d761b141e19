/*
 * Contract for supplying a data object paired with a text description.
 */
namespace Dralevio.Framework.JsonRpc
{
    public interface IDataCollector
    {
        object GetData();

        string Description { get; }
    }
}

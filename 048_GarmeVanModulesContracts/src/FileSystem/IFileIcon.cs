/*
 * Returns a file's icon as a data URI string, either through a blocking call or through a
 * Task-based call taking the same arguments.
 */
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.FileSystem
{
    [RPC("garmeVan.io.fileSystem.icon")]
    public interface IFileIcon
    {
        [RPC]
        string GetDataUri(string filePath, IconExtractionSettings settings);

        [RPC]
        Task<string> GetDataUriAsync(string filePath, IconExtractionSettings settings);
    }
}

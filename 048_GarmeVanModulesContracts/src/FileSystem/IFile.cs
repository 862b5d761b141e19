using JsonRPC;

namespace GarmeVan.Modules.Contracts.FileSystem
{
    [RPC("garmeVan.io.fileSystem.file")]
    public interface IFile
    {
        /// <summary>
        /// Retrieves the executable needed to execute the file.
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        [RPC]
        string GetAssociatedExecutable(string filePath);
    }
}

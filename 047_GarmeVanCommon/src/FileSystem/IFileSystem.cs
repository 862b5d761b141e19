/*
 * Defines the file system contract exposed over RPC as garmeVan.io.fileSystem.
 * FileSystemEntryDescription is the per-entry record returned by enumeration and description
 * calls. The enumerate, delete, move and copy calls accept an optional IProgressHandler.
 * CreateProgressHandler returns the same interface type, so a remote caller can create one and
 * pass it back into those calls.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Common.Progress;

namespace GarmeVan.Common.FileSystem
{
	/// <summary>
	/// Plain record of one entry: file and directory flags, name, extension, path, timestamps, size
	/// in bytes and attributes.
	/// </summary>
	public class FileSystemEntryDescription
    {
        public bool IsFile;
        public bool IsDirectory;
        public string Name;
        public string Extension;
        public string Path;
        public DateTime Created;
        public DateTime Modified;
        public long SizeInBytes;
        public FileAttributes Attributes;
    }

    [RPCIncludeEnumInJavaScriptProxy(typeof(FileAttributes))]
    [RPC("garmeVan.io.fileSystem")]
    public interface IFileSystem
    {
		[RPC]
		Task< FileSystemEntryDescription[] > EnumerateAsync(string path, string searchPattern = "*", bool searchInSubDirectories = false, IProgressHandler progressHandler = null);

		[RPC]
		Task DeleteAsync(string filePath, bool recursive = false, IProgressHandler progressHandler = null);

		[RPC]
		Task MoveAsync(string sourcePath, string destinationPath, IProgressHandler progressHandler = null);

		[RPC]
		Task CopyAsync(string sourcePath, string destinationPath, IProgressHandler progressHandler = null);

		[RPC]
		Task< string > ReadAllTextAsync(string filePath);

		[RPC]
		Task WriteAllTextAsync(string filePath, string contents);

		[RPC]
		Task< byte[] > ReadAsync(string filePath, int offset = 0, int count = 0);

		[RPC]
		Task WriteAsync(string filePath, byte[] contents);

		[RPC]
		bool Exists(string path);

		[RPC]
		bool IsFile(string path);

		[RPC]
		bool IsDirectory(string path);

		[RPC]
		Task CreateDirectoryAsync(string folderPath);

		[RPC]
		Task<FileSystemEntryDescription> GetDescriptionAsync(string path);

		[RPC]
		IProgressHandler CreateProgressHandler();
	}
}

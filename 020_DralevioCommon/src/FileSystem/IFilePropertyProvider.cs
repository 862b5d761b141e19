using System.Collections.Generic;
using System.IO;

namespace Dralevio.Common.FileSystem
{
    /// <summary>Loads and saves file properties of a physical path.</summary>
    public interface IFilePropertyProvider
    {
        void Load(IFileInfo ak_FileInfo, string as_PhysPath, IEnumerable<e_FileProperty> ak_Properties);
        void Save(IFileInfo ak_FileInfo, string as_PhysPath, IEnumerable<e_FileProperty> ak_Properties);
    }

    /// <summary>The provider of the standard, masked properties.</summary>
    public interface IStandardFilePropertyProvider : IFilePropertyProvider
    {
        void Load(IFileInfo ak_DestFileInfo, IFileItem ak_SrcPhysItem, e_FilePropertyMask ae_Properties);
        void Load(IFileInfo ak_DestFileInfo, string as_SrcPhysPath, e_FilePropertyMask ae_Properties);
        void Save(IFileInfo ak_SrcFileInfo, string as_DestPhysPath, e_FilePropertyMask ae_Properties);
    }

    /// <summary>Creates and opens file streams.</summary>
    public interface IFileOpener
    {
        Stream Create(string path);
        Stream Open(string path, FileMode mode, FileAccess access, FileShare share);
    }

    /// <summary>Opens plain files.</summary>
    public class FileOpener : IFileOpener
    {
        public Stream Create(string path)
        {
            return File.Create(path);
        }

        public Stream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }
    }

    public delegate bool UnaryOpCondition(IFileSystem ak_FileSystem, string as_Path, IFileItem ak_PhysItem, object ak_Parameter);

    public delegate bool UnaryOpErrorCondition(IFileSystem ak_FileSystem, string as_Path, IFileItem ak_PhysItem, System.Exception ak_Exception, object ak_Parameter);

    public delegate bool BinaryOpErrorCondition(IFileSystem ak_FileSystem, string as_SrcPath, string as_DestPath, IFileItem ak_SrcPhysItem, System.Exception ak_Exception, object ak_Parameter);
}

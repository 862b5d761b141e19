using System;
using System.Collections.Generic;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// A set of file properties by e_FileProperty, with typed access to the standard ones.
    /// </summary>
    public interface IFileInfo
    {
        IEnumerable<e_FileProperty> Indexes { get; }
        bool Has(e_FileProperty ae_Property);
        bool HasAll(e_FilePropertyMask ae_Mask);
        bool HasAny(e_FilePropertyMask ae_Mask);
        object Get(e_FileProperty ae_Property);
        T Get<T>(e_FileProperty ae_Property);
        bool TryGet(e_FileProperty ae_Property, out object ak_Value);
        void Set(e_FileProperty ae_Property, object ak_Value);

        string Name { get; set; }
        string DirectoryName { get; set; }
        string FullPath { get; }
        bool HasName { get; }
        bool HasDirectoryName { get; }
        bool HasAttributes { get; }
        System.IO.FileAttributes Attributes { get; set; }
        bool IsFile { get; }
        bool IsDirectory { get; }
        bool HasCreationTime { get; }
        DateTime CreationTimeUtc { get; set; }
        bool HasLastWriteTime { get; }
        DateTime LastWriteTimeUtc { get; set; }
        bool HasLastAccessTime { get; }
        DateTime LastAccessTimeUtc { get; set; }
        bool HasLength { get; }
        long Length { get; set; }
        bool HasChecksum { get; }
        uint Checksum { get; set; }
        bool HasVersion { get; }
        Version Version { get; set; }
        bool HasDescription { get; }
        string Description { get; set; }
        bool HasArchitecture { get; }
        e_ProcessorArchitecture Architecture { get; set; }
    }
}

using System;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// One bit per standard e_FileProperty (1 &lt;&lt; index), and the groups the file system uses.
    /// </summary>
    [Flags]
    public enum e_FilePropertyMask : uint
    {
        None = 0,
        Name = 1u << e_FileProperty.Name,
        DirectoryName = 1u << e_FileProperty.DirectoryName,
        Attributes = 1u << e_FileProperty.Attributes,
        CreationTime = 1u << e_FileProperty.CreationTime,
        LastWriteTime = 1u << e_FileProperty.LastWriteTime,
        LastAccessTime = 1u << e_FileProperty.LastAccessTime,
        Size = 1u << e_FileProperty.Size,
        Checksum = 1u << e_FileProperty.Checksum,
        Version = 1u << e_FileProperty.Version,
        Description = 1u << e_FileProperty.Description,
        Architecture = 1u << e_FileProperty.Architecture,
        BinaryType = 1u << e_FileProperty.BinaryType,
        Manifest = 1u << e_FileProperty.Manifest,
        ParentDirectory = 1u << e_FileProperty.ParentDirectory,
        Type = 1u << e_FileProperty.Type,
        ContentType = 1u << e_FileProperty.ContentType,
        /// <summary>Set where extended (unmasked) properties are asked for too.</summary>
        ExtendedMask = 1u << 31,

        PathMask = Name | DirectoryName,
        NameTypeContentTypeMask = Name | Type | ContentType,
        PathTypeContentTypeMask = PathMask | Type | ContentType,
        FileTimesMask = CreationTime | LastWriteTime | LastAccessTime,
        FileOnlyMask = Size | Checksum,
        FileSystemAttributesMask = Attributes | FileTimesMask | Size,
        FileSystemMask = FileSystemAttributesMask | FileOnlyMask | PathTypeContentTypeMask,
        VersionInfo = Version | Description,
        VersionInfoMask = VersionInfo,
        VersionArchitecture = VersionInfoMask | Architecture,
        BasicProperties = PathMask | FileSystemAttributesMask,
        Default = BasicProperties | VersionInfo,
        Standard = FileSystemMask | Checksum | VersionArchitecture | BinaryType | Manifest | ParentDirectory
    }
}

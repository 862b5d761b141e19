using System;
using System.IO;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// A file or directory and its file-system properties.
    /// </summary>
    public interface IFileItem
    {
        bool IsEmpty { get; }
        bool HasName { get; }
        string Name { get; set; }
        bool HasDirectoryName { get; }
        string DirectoryName { get; set; }
        string FullPath { get; }
        bool HasAttributes { get; }
        FileAttributes Attributes { get; set; }
        bool IsDirectory { get; }
        bool IsFile { get; }
        bool IsReadOnly { get; set; }
        bool IsHidden { get; set; }
        bool IsSystem { get; set; }
        bool HasLastWriteTime { get; }
        DateTime LastWriteTimeUtc { get; set; }
        bool HasCreationTime { get; }
        DateTime CreationTimeUtc { get; set; }
        bool HasLastAccessTime { get; }
        DateTime LastAccessTimeUtc { get; set; }
        bool HasLength { get; }
        long Length { get; set; }
    }

    public static class IFileItemExt
    {
        /// <summary>
        /// Copies the masked path and file-system properties that the source has onto the target.
        /// </summary>
        public static void CopyTo(this IFileItem ak_Source, IFileItem ak_Target, e_FilePropertyMask ae_Mask)
        {
            if ((ae_Mask & e_FilePropertyMask.DirectoryName) != 0 && ak_Source.HasDirectoryName && ak_Target.DirectoryName != ak_Source.DirectoryName)
                ak_Target.DirectoryName = ak_Source.DirectoryName;
            if ((ae_Mask & e_FilePropertyMask.Name) != 0 && ak_Source.HasName && ak_Target.Name != ak_Source.Name)
                ak_Target.Name = ak_Source.Name;
            if ((ae_Mask & e_FilePropertyMask.Size) != 0 && ak_Source.HasLength)
                ak_Target.Length = ak_Source.Length;
            if ((ae_Mask & e_FilePropertyMask.CreationTime) != 0 && ak_Source.HasCreationTime)
                ak_Target.CreationTimeUtc = ak_Source.CreationTimeUtc;
            if ((ae_Mask & e_FilePropertyMask.LastWriteTime) != 0 && ak_Source.HasLastWriteTime)
                ak_Target.LastWriteTimeUtc = ak_Source.LastWriteTimeUtc;
            if ((ae_Mask & e_FilePropertyMask.LastAccessTime) != 0 && ak_Source.HasLastAccessTime)
                ak_Target.LastAccessTimeUtc = ak_Source.LastAccessTimeUtc;
            if ((ae_Mask & e_FilePropertyMask.Attributes) != 0 && ak_Source.HasAttributes)
                ak_Target.Attributes = ak_Source.Attributes;
        }
    }
}

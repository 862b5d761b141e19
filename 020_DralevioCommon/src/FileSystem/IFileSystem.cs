using System;
using System.Collections.Generic;
using System.IO;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// A file system addressed by paths: path handling, properties, search, copy, move, delete
    /// and streams.
    /// </summary>
    public interface IFileSystem
    {
        char DirectorySeparator { get; }
        FileAttributes FilesOnlyFilter { get; }
        FileAttributes DirectoriesOnlyFilter { get; }
        FileAttributes DirectoriesAndFilesFilter { get; }
        FileAttributes CurrentDirectoryAddOnFilter { get; }
        FileAttributes ParentDirectoryAddOnFilter { get; }
        ICollection<IFilePropertyProvider> ExtendedPropertyProviders { get; }

        string GetPhysicalPath(string as_Path);
        string GetMappedPath(string as_PhysPath);
        string GetDirectoryName(string as_Path);
        string GetName(string as_Path);
        void SplitPath(string as_Path, out string as_DirectoryName, out string as_Name);
        string CombinePath(string as_DirectoryName, string as_Name);
        bool IsPathAbsolute(string as_Path);
        bool IsPathRoot(string as_Path);
        string GetFullPath(IFileInfo ak_FileInfo);

        bool Exists(string as_Path);
        bool FileExists(string as_FilePath);
        bool DirectoryExists(string as_DirectoryPath);
        bool TryGetAttributes(string as_Path, out FileAttributes ae_Attributes);
        FileAttributes GetAttributes(string as_Path);
        void SetAttributes(string as_Path, FileAttributes ae_FileAttributes);
        long GetFileSize(string as_Path);
        long CalcDirectorySize(string as_Path);
        bool Exists(IFileInfo ak_FileInfo);

        bool TryGet(string as_Path, out IFileInfo ak_FileInfo);
        IFileInfo Get(string as_Path);
        bool TryGet(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out IFileInfo ak_FileInfo);
        IFileInfo Get(string as_Path, IEnumerable<e_FileProperty> ak_Properties);
        void Refresh(IFileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties);
        void Update(IFileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties);
        bool TryGetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out IFileInfo ak_ParentFileInfo);
        IFileInfo GetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties);
        IEnumerable<IFileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties);
        IEnumerable<IFileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively,
            bool ab_Directories, bool ab_Files, bool ab_IncludeHidden);
        IEnumerable<IFileInfo> SearchChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively,
            string as_NameFilter, FileAttributes ae_AttributeFilter, Predicate<IFileInfo> ak_CustomFilter);

        IFileInfo CreateDirectory(string as_Path);
        IFileInfo CreateFile(string as_Path);
        void Create(IFileInfo ak_NewInfo);
        void CreateChild(IFileInfo ak_ParentInfo, IFileInfo ak_NewChildInfo);
        void CopyFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite);
        void CopyDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite);
        bool TryCopyMoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite, bool ab_Move,
            BinaryOpCondition ak_PreContinue, BinaryOpCondition ak_PostContinue, BinaryOpErrorCondition ak_ErrorContinue, object ak_Parameter);
        void MoveFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite);
        void MoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite);
        void DeleteFile(string as_Path);
        void DeleteDirectory(string as_Path, bool ab_Recursively);
        bool TryDeleteDirectoryRecursively(string as_Path, UnaryOpCondition ak_PreContinue,
            UnaryOpCondition ak_PostContinue, UnaryOpErrorCondition ak_ErrorContinue, object ak_Parameter);

        Stream OpenRead(string as_Path);
        Stream OpenWrite(string as_Path, FileMode ae_Mode);
        Stream Open(string as_Path, FileMode ae_Mode, FileAccess ae_Access, FileShare ae_Share);
    }

    public static class IFileSystemExt
    {
        /// <summary>The path without a trailing separator of this file system.</summary>
        public static string RemoveTrailingSeparator(this IFileSystem ak_FileSystem, string as_Path)
        {
            return as_Path.RemoveTrailingSeparator(ak_FileSystem.DirectorySeparator);
        }
    }
}

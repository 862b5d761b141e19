/*
 * Performs file and directory operations on the local disk through System.IO and reads or writes
 * file properties selected by an e_FilePropertyMask. The path-based Load reads checksum, version
 * and architecture straight from the path when no file-system bits are requested, fills in
 * attributes if they are missing, then wraps the path in an r_FileSystemItem and passes the
 * narrowed mask to the item-based Load, which copies properties through CopyTo. Save goes the
 * other way: it requires attributes, wraps the destination and copies onto it. Copy, move and
 * delete retry once after a recoverable failure, and streams are created through the injected
 * IFileOpener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dralevio.Common.IO;

namespace Dralevio.Common.FileSystem
{
    public class k_LocalFilePropertyProvider : IStandardFilePropertyProvider
    {
        /// <summary>
        /// Used only by CreateFile and OpenFile, so stream creation can be substituted; every other
        /// operation calls System.IO directly.
        /// </summary>
        private readonly IFileOpener fileOpener;
        
        public k_LocalFilePropertyProvider(IFileOpener fileOpener)
        {
            if (fileOpener == null) throw new ArgumentNullException("fileOpener");

            this.fileOpener = fileOpener;
        }

        /// <summary>
        /// Recursively copies every entry of the source directory into the destination path. The
        /// destination name is built by appending one separator and the entry name, so "D:\x" with
        /// entry "b.txt" gives "D:\x\b.txt". This relies on the caller having removed any trailing
        /// separator.
        /// </summary>
        void _CopyDirectoryContent(DirectoryInfo ak_SrcPhysDirInfo, string as_DestPhysPath)
        {
            foreach (var k_SrcPhysInfo in ak_SrcPhysDirInfo.GetFileSystemInfos("*"))
            {
                string ls_DestPhysPath = as_DestPhysPath + Path.DirectorySeparatorChar + k_SrcPhysInfo.Name;

                // Tests the Directory attribute bit rather than the runtime type, and then casts
                // to DirectoryInfo on that basis.
                if ((k_SrcPhysInfo.Attributes & FileAttributes.Directory) != 0)
                {
                    Directory.CreateDirectory(ls_DestPhysPath);

                    // The directory is created before recursing so that its children have
                    // somewhere to go.
                    _CopyDirectoryContent((DirectoryInfo)k_SrcPhysInfo, ls_DestPhysPath);

                    // Only Hidden, ReadOnly and System are carried over, and only after the
                    // content has been copied, so the content is written before the directory's
                    // attributes change.
                    if ((k_SrcPhysInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System)) != 0)
                        File.SetAttributes(ls_DestPhysPath, k_SrcPhysInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System));
                }
                else
                    CopyFile(k_SrcPhysInfo.FullName, ls_DestPhysPath, true);
            }
        }

        /// <summary>
        /// Deletes depth first: each subdirectory is emptied before its own Delete call, because a
        /// non-recursive directory delete fails on a non-empty directory.
        /// </summary>
        void _DeleteDirectoryContent(DirectoryInfo ak_PhysDirInfo)
        {
            foreach (FileSystemInfo k_PhysInfo in ak_PhysDirInfo.GetFileSystemInfos("*"))
            {
                // Clears Hidden and ReadOnly first so that the Delete below is not refused because
                // of a read-only entry.
                if ((k_PhysInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0)
                    k_PhysInfo.Attributes = k_PhysInfo.Attributes & ~(FileAttributes.Hidden | FileAttributes.ReadOnly);

                if ((k_PhysInfo.Attributes & FileAttributes.Directory) != 0)
                    _DeleteDirectoryContent((DirectoryInfo)k_PhysInfo);

                k_PhysInfo.Delete();
            }
        }

        /// <summary>
        /// Returns true only when a Hidden or ReadOnly bit was actually cleared. Callers rethrow
        /// the original exception on false, so a retry happens only when something has changed.
        /// </summary>
        protected bool ResetReadonlyHidden(string as_PhysPath)
        {
            FileAttributes le_Attributes = LoadAttributes(as_PhysPath);

            if ((le_Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) == 0)
                return false;

            SaveAttributes(as_PhysPath, le_Attributes & ~(FileAttributes.Hidden | FileAttributes.ReadOnly));

            return true;
        }

        /// <summary>
        /// Each property is set only when its mask bit is requested and the file carries a value;
        /// otherwise the existing value in ak_FileInfo is left as it is.
        /// </summary>
        protected void LoadVersionInfo(IFileInfo ak_FileInfo, string as_PhysPath, e_FilePropertyMask ae_Properties)
        {
            FileVersionInfo k_VersionInfo = FileVersionInfo.GetVersionInfo(as_PhysPath);
            if ((ae_Properties & e_FilePropertyMask.Description) != 0 && k_VersionInfo.FileDescription != null) ak_FileInfo.Description = k_VersionInfo.FileDescription;
            // The FileVersion string only gates this; the Version is built from the four numeric
            // parts instead of being parsed from that string.
            if ((ae_Properties & e_FilePropertyMask.Version) != 0 && k_VersionInfo.FileVersion != null) ak_FileInfo.Version = new Version(k_VersionInfo.FileMajorPart, k_VersionInfo.FileMinorPart, k_VersionInfo.FileBuildPart, k_VersionInfo.FilePrivatePart);
        }

        protected void LoadArchitecture(IFileInfo ak_FileInfo, string as_PhysPath)
        {
            e_ProcessorArchitecture le_ProcessorArchitecture = k_File.GetFileArchitecture(as_PhysPath);

            // An Unknown result leaves whatever architecture ak_FileInfo already holds.
            if (le_ProcessorArchitecture != e_ProcessorArchitecture.Unknown)
                ak_FileInfo.Architecture = le_ProcessorArchitecture;
        }

        public long GetFileSize(string as_SrcPhysPath)
        {
            return k_File.GetFileSize(as_SrcPhysPath);
        }

        public long CalcDirectorySize(string as_SrcPhysPath)
        {
            return k_File.CalcDirectorySize(as_SrcPhysPath);
        }

        public void SetFileSize(IFileItem ak_FileItem, string as_PhysPath)
        {
            k_File.SetFileSize(as_PhysPath, ak_FileItem.Length);
        }

        /// <summary>
        /// Converts the property list to a mask and uses the path-based overload.
        /// </summary>
        public void Load(IFileInfo ak_FileInfo, string as_SrcPhysPath, IEnumerable<e_FileProperty> ak_Properties)
        {
            Load(ak_FileInfo, as_SrcPhysPath, r_FileProperties.MakeMask(ak_Properties));
        }

        public void Save(IFileInfo ak_FileInfo, string as_DestPhysPath, IEnumerable<e_FileProperty> ak_Properties)
        {
            Save(ak_FileInfo, as_DestPhysPath, r_FileProperties.MakeMask(ak_Properties));
        }

        /// <summary>
        /// Only wraps the path; neither FileInfo nor DirectoryInfo checks that the entry exists
        /// when it is constructed.
        /// </summary>
        public IFileItem GetFile(string as_PhysPath)
        {
            return new r_FileSystemItem(new FileInfo(as_PhysPath));
        }

        public IFileItem GetDirectory(string as_PhysPath)
        {
            return new r_FileSystemItem(new DirectoryInfo(as_PhysPath));
        }

        /// <summary>
        /// Returns false either when reading the attributes throws, for example for a missing path,
        /// or when the -1 sentinel comes back. CopyDirectory treats false as meaning the
        /// destination does not exist.
        /// </summary>
        public bool TryLoadAttributes(string as_PhysPath, out FileAttributes ae_Attributes)
        {
            try
            {
                ae_Attributes = File.GetAttributes(as_PhysPath);
                return ae_Attributes != ((FileAttributes)(-1));
            }
            catch
            {
                ae_Attributes = (FileAttributes)(-1);
                return false;
            }
        }

        public FileAttributes LoadAttributes(string as_PhysPath)
        {
            return File.GetAttributes(as_PhysPath);
        }

        public void SaveAttributes(string as_PhysPath, FileAttributes ae_FileAttributes)
        {
            File.SetAttributes(as_PhysPath, ae_FileAttributes);
        }

        /// <summary>
        /// CopyTo moves the masked properties from the physical item into the destination; the cast
        /// requires ak_DestFileInfo to also implement IFileItem. The file-only extras are then read
        /// from the source's FullPath when either side is a file.
        /// </summary>
        public void Load(IFileInfo ak_DestFileInfo, IFileItem ak_SrcPhysItem, e_FilePropertyMask ae_Properties)
        {
            ak_SrcPhysItem.CopyTo((IFileItem)ak_DestFileInfo, ae_Properties);

            if (ak_DestFileInfo.IsFile || ak_SrcPhysItem.IsFile)
            {
                var ls_SrcPhysPath = ak_SrcPhysItem.FullPath;

                if ((ae_Properties & e_FilePropertyMask.Checksum) != 0)
                    ak_DestFileInfo.Checksum = k_File.CalcFileChecksum(ls_SrcPhysPath);

                if ((ae_Properties & e_FilePropertyMask.VersionInfoMask) != 0)
                    LoadVersionInfo(ak_DestFileInfo, ls_SrcPhysPath, ae_Properties);

                if ((ae_Properties & e_FilePropertyMask.Architecture) != 0)
                    LoadArchitecture(ak_DestFileInfo, ls_SrcPhysPath);
            }
        }

        /// <summary>
        /// With no file-system bits set, the extras are computed from the path directly, and only
        /// for files; a directory returns at once without loading attributes.
        /// </summary>
        public void Load(IFileInfo ak_DestFileInfo, string as_SrcPhysPath, e_FilePropertyMask ae_Properties)
        {
            if ((ae_Properties & e_FilePropertyMask.FileSystemMask) == 0)
            {
                if (!ak_DestFileInfo.IsFile)
                    return;

                if ((ae_Properties & e_FilePropertyMask.Checksum) != 0)
                    ak_DestFileInfo.Checksum = k_File.CalcFileChecksum(as_SrcPhysPath);

                if ((ae_Properties & e_FilePropertyMask.VersionInfoMask) != 0)
                    LoadVersionInfo(ak_DestFileInfo, as_SrcPhysPath, ae_Properties);

                if ((ae_Properties & e_FilePropertyMask.Architecture) != 0)
                    LoadArchitecture(ak_DestFileInfo, as_SrcPhysPath);
            }

            // Attributes are filled in only when missing, so values already present are not
            // overwritten from disk.
            if (!ak_DestFileInfo.HasAttributes)
                ak_DestFileInfo.Attributes = LoadAttributes(as_SrcPhysPath);

            // Narrows the mask to the listed groups; if none of them remain, no wrapper is created
            // and the item-based Load is skipped.
            ae_Properties &= e_FilePropertyMask.FileTimesMask | e_FilePropertyMask.VersionArchitecture | e_FilePropertyMask.FileOnlyMask | e_FilePropertyMask.PathTypeContentTypeMask | e_FilePropertyMask.ExtendedMask;

            if (ae_Properties != 0)
                Load(ak_DestFileInfo, ak_DestFileInfo.IsFile ? GetFile(as_SrcPhysPath) : GetDirectory(as_SrcPhysPath), ae_Properties);
        }

        /// <summary>
        /// Copies the masked properties onto the physical item, then hands the same mask to the
        /// item-only Save.
        /// </summary>
        public void Save(IFileInfo ak_SrcFileInfo, IFileItem ak_DestPhysItem, e_FilePropertyMask ae_Properties)
        {
            ((IFileItem)ak_SrcFileInfo).CopyTo(ak_DestPhysItem, ae_Properties);

            Save(ak_DestPhysItem, ae_Properties);
        }

        /// <summary>
        /// Does nothing unless a file-system bit is requested. Attributes are required because
        /// IsFile picks the wrapper type, and an ArgumentException is thrown without them.
        /// </summary>
        public void Save(IFileInfo ak_SrcFileInfo, string as_DestPhysPath, e_FilePropertyMask ae_Properties)
        {
            if ((ae_Properties & e_FilePropertyMask.FileSystemMask) == 0)
                return;

            if (!ak_SrcFileInfo.HasAttributes)
                throw new System.ArgumentException("ak_FileInfo contains no attributes");

            Save(ak_SrcFileInfo, ak_SrcFileInfo.IsFile ? GetFile(as_DestPhysPath) : GetDirectory(as_DestPhysPath), ae_Properties);
        }

        public void Save(IFileItem ak_DestPhysItem, e_FilePropertyMask ae_Properties)
        {
        }

        /// <summary>
        /// Requires an r_FileSystemItem that wraps a DirectoryInfo. Because this is an iterator,
        /// the casts and the directory read happen on first enumeration, not when the method is
        /// called.
        /// </summary>
        public IEnumerable<IFileItem> GetChildren(IFileItem ak_ParentPhysItem, string as_SearchPattern)
        {
            var k_PhysInfo = (DirectoryInfo)((r_FileSystemItem)ak_ParentPhysItem).mk_Info;

            foreach (var k_FileSysInfo in k_PhysInfo.GetFileSystemInfos(as_SearchPattern))
                yield return new r_FileSystemItem(k_FileSysInfo);
        }

        /// <summary>
        /// Returns the matching file and directory paths all at once, not lazily.
        /// </summary>
        public IEnumerable<string> GetChildren(string as_ParentPhysPath, string as_SearchPattern)
        {
            return Directory.GetFileSystemEntries(as_ParentPhysPath, as_SearchPattern);
        }

        public void CreateDirectory(string as_DestPhysPath)
        {
            Directory.CreateDirectory(as_DestPhysPath);
        }

        public void CreateFile(string as_DestPhysPath)
        {
            // Creates the file and disposes the stream at once, leaving an empty file.
            using (fileOpener.Create(as_DestPhysPath)) { }
        }

        public Stream OpenFile(string as_PhysPath, FileMode ae_FileMode, FileAccess ae_FileAccess, FileShare ae_FileShare)
        {
            return fileOpener.Open(as_PhysPath, ae_FileMode, ae_FileAccess, ae_FileShare);
        }

        /// <summary>
        /// Trailing separators are removed so that _CopyDirectoryContent joins paths with exactly
        /// one separator. If the destination exists and ab_Overwrite is true, the source is merged
        /// into it: matching files are replaced and extra destination entries are kept.
        /// </summary>
        public void CopyDirectory(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
        {
            as_SrcPhysPath = k_LocalFileSystem.RemoveTrailingSeparatorChar(as_SrcPhysPath);
            as_DestPhysPath = k_LocalFileSystem.RemoveTrailingSeparatorChar(as_DestPhysPath);

            var k_SrcPhysDirInfo = new DirectoryInfo(as_SrcPhysPath);

            FileAttributes k_DestDirAttrs;
            if (!TryLoadAttributes(as_DestPhysPath, out k_DestDirAttrs))
                Directory.CreateDirectory(as_DestPhysPath);
            else if (!ab_Overwrite)
                throw new IOException("Directory " + as_DestPhysPath + " already exists");

            _CopyDirectoryContent(k_SrcPhysDirInfo, as_DestPhysPath);

            // The root directory's Hidden, ReadOnly and System bits are applied last, after all
            // content is in place.
            if ((k_SrcPhysDirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System)) != 0)
                SaveAttributes(as_DestPhysPath, k_SrcPhysDirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System));
        }

        /// <summary>
        /// Retries once. If the destination's parent is missing, it is created; if the parent
        /// exists, the failure has another cause and is rethrown. If access is denied, Hidden and
        /// ReadOnly are cleared from the destination. The second File.Copy is unguarded, so any
        /// further failure propagates.
        /// </summary>
        public void CopyFile(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
        {
            try
            {
                File.Copy(as_SrcPhysPath, as_DestPhysPath, ab_Overwrite);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                var ls_DestDirPhysPath = k_LocalFileSystem.GetDirectoryName(as_DestPhysPath);
                if (Directory.Exists(ls_DestDirPhysPath)) throw;

                Directory.CreateDirectory(ls_DestDirPhysPath);
            }
            catch (UnauthorizedAccessException)
            {
                if (!ResetReadonlyHidden(as_DestPhysPath)) throw;
            }
            
            File.Copy(as_SrcPhysPath, as_DestPhysPath, ab_Overwrite);
        }

        /// <summary>
        /// Paths are trimmed inside the try, so the catch blocks and the final Move all see the
        /// trimmed values.
        /// </summary>
        public void MoveDirectory(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
        {
            try
            {
                as_DestPhysPath = k_LocalFileSystem.RemoveTrailingSeparatorChar(as_DestPhysPath);
                as_SrcPhysPath = k_LocalFileSystem.RemoveTrailingSeparatorChar(as_SrcPhysPath);

                Directory.Move(as_SrcPhysPath, as_DestPhysPath);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                var ls_DestDirPhysPath = k_LocalFileSystem.GetDirectoryName(as_DestPhysPath);
                if (Directory.Exists(ls_DestDirPhysPath)) throw;
                
                Directory.CreateDirectory(ls_DestDirPhysPath);
            }
            catch (IOException)
            {
                // Moving a directory onto itself, compared case-insensitively, is rethrown rather
                // than deleted and retried.
                if (string.Equals(as_SrcPhysPath, as_DestPhysPath, StringComparison.OrdinalIgnoreCase)) throw;

                // A different first character is taken to mean a different drive, for example
                // "C:\a" to "D:\b", which Directory.Move cannot handle. In that case the directory
                // is copied and the source deleted, and the final Move is skipped.
                if (as_SrcPhysPath[0] != as_DestPhysPath[0])
                {
                    CopyDirectory(as_SrcPhysPath, as_DestPhysPath, ab_Overwrite);
                    DeleteDirectory(as_SrcPhysPath);
                    return;
                }
                
                // On the same drive, the IOException is assumed to come from an existing
                // destination; it is deleted only when overwriting is allowed, and otherwise the
                // exception is rethrown.
                if (ab_Overwrite && Directory.Exists(as_DestPhysPath))
                    DeleteDirectory(as_DestPhysPath);
                else
                    throw;
            }
            
            Directory.Move(as_SrcPhysPath, as_DestPhysPath);
        }

        /// <summary>
        /// File.Move here does not overwrite, so an existing destination raises an IOException that
        /// is handled by deleting the destination and retrying.
        /// </summary>
        public void MoveFile(string as_SrcPhysPath, string as_DestPhysPath, bool ab_Overwrite)
        {
            try
            {
                File.Move(as_SrcPhysPath, as_DestPhysPath);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                var ls_DestDirPhysPath = k_LocalFileSystem.GetDirectoryName(as_DestPhysPath);
                if (Directory.Exists(ls_DestDirPhysPath)) throw;
                
                Directory.CreateDirectory(ls_DestDirPhysPath);
            }
            catch (IOException)
            {
                // A missing source also raises an IOException (FileNotFoundException), and the
                // File.Exists check makes that case rethrow instead of deleting the destination.
                if (!ab_Overwrite || !File.Exists(as_SrcPhysPath)) throw;
                
                DeleteFile(as_DestPhysPath);
            }
            
            File.Move(as_SrcPhysPath, as_DestPhysPath);
        }

        /// <summary>
        /// A non-recursive delete that fails on a non-empty directory; only a Hidden or ReadOnly
        /// directory gets a second attempt.
        /// </summary>
        public void DeleteSingleDirectory(string as_SrcPhysPath)
        {
            try
            {
                Directory.Delete(as_SrcPhysPath, false);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                if (!ResetReadonlyHidden(as_SrcPhysPath)) throw;
            }

            Directory.Delete(as_SrcPhysPath, false);
        }

        /// <summary>
        /// A missing directory returns silently. Otherwise the directory's own Hidden and ReadOnly
        /// bits are cleared, its content is removed, and then the now-empty directory is deleted.
        /// </summary>
        public void DeleteDirectory(string as_SrcPhysPath)
        {
            as_SrcPhysPath = k_LocalFileSystem.RemoveTrailingSeparatorChar(as_SrcPhysPath);

            var k_PhysDirInfo = new DirectoryInfo(as_SrcPhysPath);
            if (!k_PhysDirInfo.Exists) return;

            if ((k_PhysDirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0)
                k_PhysDirInfo.Attributes = k_PhysDirInfo.Attributes & ~(FileAttributes.Hidden | FileAttributes.ReadOnly);

            _DeleteDirectoryContent(k_PhysDirInfo);

            k_PhysDirInfo.Delete();
        }

        /// <summary>
        /// Same single retry as DeleteSingleDirectory: clear Hidden and ReadOnly, then try once
        /// more.
        /// </summary>
        public void DeleteFile(string as_SrcPhysPath)
        {
            try
            {
                File.Delete(as_SrcPhysPath);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                if (!ResetReadonlyHidden(as_SrcPhysPath)) throw;
            }

            File.Delete(as_SrcPhysPath);
        }

        /// <summary>
        /// Requires an r_FileSystemItem and deletes its wrapped FileSystemInfo. For a directory the
        /// delete is non-recursive, so a non-empty directory still fails after the retry.
        /// </summary>
        public void Delete(IFileItem ak_PhysItem)
        {
            var k_FileSystemInfo = ((r_FileSystemItem)ak_PhysItem).mk_Info;
            
            try
            {
                k_FileSystemInfo.Delete();
                return;
            }
            catch (UnauthorizedAccessException)
            {
                // Rethrows when neither Hidden nor ReadOnly is set, since clearing them could not
                // change the outcome.
                if ((k_FileSystemInfo.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) == 0) throw;
                
                k_FileSystemInfo.Attributes = k_FileSystemInfo.Attributes & ~(FileAttributes.Hidden | FileAttributes.ReadOnly);
            }

            k_FileSystemInfo.Delete();
        }
    }
}

/*
 * Static file and directory helpers over System.IO: directory size sums, file length reading and
 * truncation, a checksum, version-resource reading, attribute lookup and executable architecture.
 * The directory size overloads all funnel into the four-argument version, which recurses through
 * subdirectories. Most other members are thin single-call wrappers, some in a Try form that
 * reports failure through the return value.
 */
using System;
using System.Diagnostics;
using System.IO;
using Dralevio.Common.Tools;

namespace Dralevio.Common.IO
{
	public static class k_File
	{
		/// <summary>
		/// Defaults to recursive with no filters.
		/// </summary>
		public static long CalcDirectorySize(string as_PhysPath)
		{
			var lk_DirInfo = new DirectoryInfo(as_PhysPath);
			return CalcDirectorySize(lk_DirInfo, true, null, null);
		}

		public static long CalcDirectorySize(string as_PhysPath, bool ab_Recursive)
		{
			var lk_DirInfo = new DirectoryInfo(as_PhysPath);
			return CalcDirectorySize(lk_DirInfo, ab_Recursive, null, null);
		}

		public static long CalcDirectorySize(DirectoryInfo ak_SrcPhysDirInfo)
		{
			return CalcDirectorySize(ak_SrcPhysDirInfo, true, null, null);
		}

		/// <summary>
		/// Each filter is applied at every level, because both are passed down the recursion. A
		/// rejected directory excludes its whole subtree.
		/// </summary>
		public static long CalcDirectorySize(DirectoryInfo ak_SrcPhysDirInfo, bool ab_Recursive, Func<FileInfo, bool> fileFilter = null, Func<DirectoryInfo, bool> directoryFilter = null)
		{
			long ll_Size = 0;

			try {
				foreach (var fileInfo in ak_SrcPhysDirInfo.GetFiles()) {
					if (fileFilter == null || fileFilter(fileInfo)) {
						ll_Size += fileInfo.Length;
					}
				}

				if (ab_Recursive) {
					foreach (var subDir in ak_SrcPhysDirInfo.GetDirectories()) {
						if (directoryFilter == null || directoryFilter(subDir)) {
							ll_Size += k_File.CalcDirectorySize(subDir, true, fileFilter, directoryFilter);
						}
					}
				}
			}
			catch( Exception lk_Exc ) {
				Trace.TraceError("{0}", lk_Exc.ToString());
			}

			return ll_Size;
		}

		public static long GetFileSize(string as_PhysPath)
		{
			// Opening the file with FileShare.Read fails if another handle holds it for writing.
			using (var lk_FileStream = new FileStream(as_PhysPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				return lk_FileStream.Length;
		}

		/// <summary>
		/// Reads the length from FileInfo metadata without opening a stream.
		/// </summary>
		public static long GetFileSize2(string as_PhysPath)
		{
			return new FileInfo(as_PhysPath).Length;
		}

		public static void SetFileSize(string as_PhysPath, long al_NewSize)
		{
			// FileShare.None needs exclusive access; SetLength truncates or zero-extends the file
			// to al_NewSize.
			using (var lk_FileStream = new FileStream(as_PhysPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				lk_FileStream.SetLength(al_NewSize);
		}

		public static uint CalcFileChecksum(string as_PhysPath)
		{
			using (var lk_FileStream = new FileStream(as_PhysPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				return k_Adler32.Calculate(lk_FileStream);
		}

        public static void GetFileVersionNDescription(string as_PhysPath, out Version ak_Version, out string as_Description)
        {
            var lk_FileVersion = FileVersionInfo.GetVersionInfo(as_PhysPath);
            // Builds the version from the four numeric parts only when a version string is
            // present; otherwise the version is null.
            ak_Version = (lk_FileVersion.FileVersion != null) ? new Version(lk_FileVersion.FileMajorPart, lk_FileVersion.FileMinorPart, lk_FileVersion.FileBuildPart, lk_FileVersion.FilePrivatePart) : null;
            as_Description = lk_FileVersion.FileDescription;
        }

        public static bool TryGetFileVersion(string as_PhysPath, out Version ak_Version)
        {
            var lk_FileVersion = FileVersionInfo.GetVersionInfo(as_PhysPath);
            ak_Version = (lk_FileVersion.FileVersion != null) ? new Version(lk_FileVersion.FileMajorPart, lk_FileVersion.FileMinorPart, lk_FileVersion.FileBuildPart, lk_FileVersion.FilePrivatePart) : null;
            return ak_Version != null;
        }

        public static bool TryGetAttributes(string as_PhysPath, out FileAttributes ae_Attributes)
        {
            try {
                ae_Attributes = File.GetAttributes(as_PhysPath);
                return true;
            }
            catch {
                // On any exception, the attributes are set to all bits and false is returned, so
                // callers should check the result first.
                ae_Attributes = unchecked((FileAttributes) (-1));
                return false;
            }
        }

        public static e_ProcessorArchitecture GetFileArchitecture(string as_PhysPath)
        {
            return PEImageHelper.GetArchitecture(as_PhysPath);
        }

        public static bool TryGetFileArchitecture(string as_PhysPath, out e_ProcessorArchitecture ae_Architecture) {
            ae_Architecture = PEImageHelper.GetArchitecture(as_PhysPath);
            // Success means only that the helper returned something other than Unknown.
            return ae_Architecture != e_ProcessorArchitecture.Unknown;
        }
    }
}

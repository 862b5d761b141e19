using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// File streams for paths that may name an NTFS alternate stream ("file.txt:stream"),
    /// and the space of the volume of a path.
    /// </summary>
    public static class FileTools
    {
        public static Stream Create(string path)
        {
            return Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        public static Stream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            if (!IsStreamPath(path))
            {
                return new FileStream(path, mode, access, share);
            }

            uint lui_Access = ((access & FileAccess.Read) != 0 ? 0x80000000u : 0) | ((access & FileAccess.Write) != 0 ? 0x40000000u : 0);
            var lk_Handle = CreateFile(path, lui_Access, (uint)share, IntPtr.Zero, (uint)(mode == FileMode.Append ? FileMode.OpenOrCreate : mode), 0x80, IntPtr.Zero);
            if (lk_Handle.IsInvalid)
            {
                throw new Win32Exception();
            }
            var lk_Stream = new FileStream(lk_Handle, access);
            if (mode == FileMode.Append)
            {
                lk_Stream.Seek(0, SeekOrigin.End);
            }
            return lk_Stream;
        }

        /// <summary>Free and total bytes of the volume that holds the path.</summary>
        public static void GetDiskSpaces(string path, ref long freeBytes, ref long totalBytes)
        {
            var lk_Drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            freeBytes = lk_Drive.AvailableFreeSpace;
            totalBytes = lk_Drive.TotalSize;
        }

        /// <summary>A colon after the drive part names a stream of the file.</summary>
        private static bool IsStreamPath(string path)
        {
            return path.IndexOf(':', Path.IsPathRooted(path) && path.Length > 1 && path[1] == ':' ? 2 : 0) >= 0;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}

/*
 * Adds image helpers to the file system abstraction: one scales a file's own picture down to a
 * thumbnail, and the other renders the icon associated with a path as a bitmap of the requested
 * size.
 */
using System;
using System.Drawing;
using Dralevio.Common;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.FileSystem {
    public static class IFileSystemExtensions {
        public static Image GetThumbnail(this IFileSystem fs, String filePath, Int32 width, Int32 height) {
            using (Image image = Image.FromFile(fs.GetPhysicalPath(filePath))) {
                return image.GetThumbnailImage(width, height, () => false , IntPtr.Zero);
            }
        }

        public static Image GetAssociatedImage(this IFileSystem fs, String as_FileType, Int32 ai_Width, Int32 ai_Height) {
            using (Icon icon = Icon.ExtractAssociatedIcon(as_FileType)) {
                using (Bitmap bitmap = icon.ToBitmap()) {
                    // The resized copy is a new bitmap, so it outlives the icon and source bitmap
                    // disposed here.
                    return new Bitmap(bitmap, ai_Width, ai_Height);
                }
            }
        }
    }
}

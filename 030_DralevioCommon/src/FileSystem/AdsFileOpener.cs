/*
 * Satisfies the file opener contract by handing stream creation and opening straight to the
 * matching FileTools helpers.
 */
using System;
using System.IO;

using Dralevio.Common.Tools;

namespace Dralevio.Common.FileSystem {
    public class AdsFileOpener : IFileOpener {
        public Stream Create(String path) {
            return FileTools.Create(path);
        }

        public Stream Open(String path, FileMode mode, FileAccess access, FileShare share) {
            return FileTools.Open(path, mode, access, share);
        }
    }
}

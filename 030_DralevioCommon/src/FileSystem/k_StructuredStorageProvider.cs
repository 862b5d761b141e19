/*
 * Loads file properties from a k_StructuredStorage opened on the file's physical path, with the
 * logical path overload first translating the path through the file system.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.FileSystem {
    public class k_StructuredStorageProvider : IFilePropertyProvider {
        #region IFilePropertyProvider Members
        public void Load(IFileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties) {
            this.Load(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
        }

        public void Load(IFileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties) {
            // The storage is disposed as soon as its values have been copied.
            using (k_StructuredStorage storage = new k_StructuredStorage(as_PhysPath, true)) {
                foreach (var values in storage.GetValues(ak_Properties)) {
                    // Every returned value is written, replacing whatever the file info already
                    // held for that property.
                    ak_FileInfo.Set(values.Key, values.Value);
                }
            }
        }

        public void Save(IFileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties) {
            this.Save(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path ), ak_Properties);
        }

        public void Save(IFileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties) {
            throw new NotImplementedException();
        }
        #endregion
    }
}

/*
 * Fills a file info object with media properties read through the shell. Load narrows the request
 * to the supported range and skips all shell work when nothing remains; otherwise it opens a
 * k_ShellFolderStorage on the physical path and disposes it once the values are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Common.FileSystem {
    public class k_ShellFolderStorageProvider : IFilePropertyProvider {
        #region IFilePropertyProvider Members
        /// <summary>
        /// The path overloads first turn the logical path into a physical one through the file
        /// system.
        /// </summary>
        public void Load(IFileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties) {
            this.Load(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path), ak_Properties);
        }

        public void Load(IFileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties) {
            IEnumerable<e_FileProperty> lk_SupportedProperties = ak_Properties.Where(prop => k_ShellFolderStorage.IsPropertySupported(prop));
            if (!lk_SupportedProperties.Any()) {
                return;
            }

            Object lr_Value;
            using (k_ShellFolderStorage lk_Storage = new k_ShellFolderStorage(as_PhysPath)) {
                foreach (var lr_Values in lk_Storage.GetValues(lk_SupportedProperties)) {
                    // A property is set only when the file info lacks it or holds null, so a value
                    // already present is kept.
                    if (!ak_FileInfo.TryGet(lr_Values.Key, out lr_Value) || lr_Value == null) {
                        ak_FileInfo.Set(lr_Values.Key, lr_Values.Value);
                    }
                }
            }
        }

        public void Save(IFileInfo ak_FileInfo, IFileSystem ak_FileSystem, String as_Path, IEnumerable<e_FileProperty> ak_Properties) {
            this.Save(ak_FileInfo, ak_FileSystem.GetPhysicalPath(as_Path ), ak_Properties);
        }

        public void Save(IFileInfo ak_FileInfo, String as_PhysPath, IEnumerable<e_FileProperty> ak_Properties) {
            //Not writable.
        }
        #endregion
    }
}

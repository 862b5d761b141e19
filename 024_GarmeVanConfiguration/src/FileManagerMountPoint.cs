namespace GarmeVan.Configuration
{
    /// <summary>
    /// Represents an entry point to a directory structure in the FileManager.
    /// </summary>
    public class FileManagerMountPoint
    {
        /// <summary>
        /// Gets or sets a flag, which advices the FileManager to allow the creation of directories containted within
        /// this directory structure. 
        /// </summary>
        public bool? CanCreateFolder { get; set; }

        /// <summary>
        /// Gets or sets a flag, which advices the FileManager to allow the deletion of files from this kind of directory.
        /// </summary>
        public bool? CanDelete { get; set; }

        /// <summary>
        /// Gets or sets a flag, which advices the FileManager to allow the renaming of files in this kind of directory.
        /// </summary>
        public bool? CanRename { get; set; }

        /// <summary>
        /// Gets or sets an optional display name for this mount point.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a flag, which advices the FileManager to disallow any filesystem manipulation in this directory
        /// structure.
        /// </summary>
        public bool? IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the directory path to this mount point.
        /// </summary>
        public string? Path { get; set; }
    }
}

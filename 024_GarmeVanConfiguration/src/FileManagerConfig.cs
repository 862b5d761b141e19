namespace GarmeVan.Configuration;

/// <summary>
/// Represents the configuration of the FileManager service.
/// </summary>
public class FileManagerConfig
{
    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to add a mount point for the Windows "Downloads" directory.
    /// </summary>
    /// <remarks>
    /// If this value is <see langword="true"/>, the FileManager adds an additional mount point. The default value is
    /// <see langword="false"/>.
    /// </remarks>
    public bool AddDownloadsMountPoint { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to add mount points for any external storage device.
    /// </summary>
    /// <remarks>
    /// If this value is <see langword="true"/>, the FileManager adds an additional mount point for each external
    /// storage device. The default value is <see langword="false"/>.
    /// </remarks>
    public bool AddExternalStorageMountPoints { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to enable or disable the bread crumb bar.
    /// </summary>
    public bool? AllowBreadCrumbs { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to load custom file icons.
    /// </summary>
    /// <remarks>
    /// If this value is <see langword="true"/>, the FileManager will load a custom icon for a file, e.g. from the
    /// file type (HTM, TXT, DOCX, ...), a shortcut (LNK), the desktop (INI). The default value is
    /// <see langword="false"/>.
    /// </remarks>
    public bool AllowCustomFileIcons { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to enable or disable the tree.
    /// </summary>
    public bool? AllowTreeView { get; set; }

    /// <summary>
    /// Gets or sets the default size of an item in the FileManager view (in pixels).
    /// </summary>
    public long DefaultItemSize { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to show files in details view or icon view.
    /// </summary>
    public bool? DefaultViewIsDetails { get; set; }

    /// <summary>
    /// Gets or sets a mount point for the "Downloads" directory.
    /// </summary>
    /// <remarks>
    /// Mount points can be configured via property <see cref="AddDownloadsMountPoint"/>.
    /// </remarks>
    public FileManagerMountPoint? DownloadsMountPoint { get; set; }

    /// <summary>
    /// Gets or sets the mount point for the external storage devices.
    /// </summary>
    /// <remarks>
    /// Mount points can be configured via property <see cref="AddExternalStorageMountPoints"/>.
    /// </remarks>
    public FileManagerMountPoint? ExternalStorageMountPoints { get; set; }

    /// <summary>
    /// Gets or sets the configured or detected mount points.
    /// </summary>
    public FileManagerMountPoint[]? MountPoints { get; set; }

    /// <summary>
    /// Gets or sets the display name of root directory.
    /// </summary>
    /// <remarks>
    /// The value may contain markup which is resolved by the JavaScript runtime.
    /// </remarks>
    public string RootDisplayName { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to show the file name extensions.
    /// </summary>
    public bool? ShowExtensions { get; set; }

    /// <summary>
    /// Gets or sets a flag, which advices the FileManager to show files in tree view.
    /// </summary>
    public bool? ShowFilesInTreeView { get; set; }

    /// <summary>
    /// Gets or sets the configuration if FileManager toolbar buttons.
    /// </summary>
    public FileManagerToolbarButton[]? ToolbarButtons { get; set; }
}

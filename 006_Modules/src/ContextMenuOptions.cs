/*
 * Holds one on/off flag per context menu entry. Every flag starts false, so a new instance shows
 * no entries until callers turn them on. The copy constructor duplicates the whole set, so a
 * caller can change a copy without touching the original.
 */
using System.Linq;

class ContextMenuOptions
{
    public ContextMenuOptions()
    {
    }

    /// <summary>
    /// Copies all 17 flags one by one, and a null argument throws NullReferenceException. A new
    /// Show property needs its own line here, or copies will quietly leave it false.
    /// </summary>
    public ContextMenuOptions(ContextMenuOptions from)
    {
        this.ShowBack = from.ShowBack;
        this.ShowForward = from.ShowForward;
        this.ShowReload = from.ShowReload;
        this.ShowPrint = from.ShowPrint;
        this.ShowSearch = from.ShowSearch;
        this.ShowOpenLinkInNewWindow = from.ShowOpenLinkInNewWindow;
        this.ShowOpenLinkInNewTab = from.ShowOpenLinkInNewTab;
        this.ShowDownload = from.ShowDownload;
        this.ShowOpenImageInNewTab = from.ShowOpenImageInNewTab;
        this.ShowCopyImage = from.ShowCopyImage;
        this.ShowCopy = from.ShowCopy;
        this.ShowCut = from.ShowCut;
        this.ShowPaste = from.ShowPaste;
        this.ShowDelete = from.ShowDelete;
        this.ShowSelectAll = from.ShowSelectAll;
        this.ShowUndo = from.ShowUndo;
        this.ShowRedo = from.ShowRedo;
    }

    /// <summary>
    /// Entries are hidden by default. Each flag must be set to true to show that entry.
    /// </summary>
    public bool ShowBack { get; set; } = false;

    public bool ShowForward { get; set; } = false;

    public bool ShowReload { get; set; } = false;

    public bool ShowPrint { get; set; } = false;

    public bool ShowSearch { get; set; } = false;

    public bool ShowOpenLinkInNewWindow { get; set; } = false;

    public bool ShowOpenLinkInNewTab { get; set; } = false;

    public bool ShowDownload { get; set; } = false;

    public bool ShowOpenImageInNewTab { get; set; } = false;

    public bool ShowCopyImage { get; set; } = false;

    public bool ShowCopy { get; set; } = false;

    public bool ShowCut { get; set; } = false;

    public bool ShowPaste { get; set; } = false;

    public bool ShowDelete { get; set; } = false;

    public bool ShowSelectAll { get; set; } = false;

    public bool ShowUndo { get; set; } = false;

    public bool ShowRedo { get; set; } = false;
    
}

/*
 * Holds per-item context menu settings plus an Enabled switch. Every member is nullable, so when
 * this is merged as BrowserConfig.ContextMenu through BrowserConfig.Merge, any item left null
 * keeps the default's value.
 */
namespace GarmeVan.Configuration
{
    public class BrowserContextMenuConfig
    {
        public bool? Enabled { get; set; }

        /// <summary>
        /// Each Show entry takes a BrowserContextMenuState value, and null means nothing is set at
        /// this layer.
        /// </summary>
        public BrowserContextMenuState? ShowBack { get; set; }

        public BrowserContextMenuState? ShowCopy { get; set; }

        public BrowserContextMenuState? ShowCopyImage { get; set; }

        public BrowserContextMenuState? ShowCut { get; set; }

        public BrowserContextMenuState? ShowDelete { get; set; }

        public BrowserContextMenuState? ShowDownload { get; set; }

        public BrowserContextMenuState? ShowForward { get; set; }

        public BrowserContextMenuState? ShowOpenImageInNewTab { get; set; }

        public BrowserContextMenuState? ShowOpenLinkInNewTab { get; set; }

        public BrowserContextMenuState? ShowOpenLinkInNewWindow { get; set; }

        public BrowserContextMenuState? ShowPaste { get; set; }

        public BrowserContextMenuState? ShowPrint { get; set; }

        public BrowserContextMenuState? ShowRedo { get; set; }

        public BrowserContextMenuState? ShowReload { get; set; }

        public BrowserContextMenuState? ShowSearch { get; set; }

        public BrowserContextMenuState? ShowSelectAll { get; set; }

        public BrowserContextMenuState? ShowUndo { get; set; }
    }
}

/*
 * Builds the context-menu visibility flags for one browser from its settings and the app
 * configuration. The constructor reads the browser's menu, UI and popup settings once, then sets
 * each flag by passing the item's menu state, the toolbar setting and the matching toolbar button
 * to CallShow. Features that are switched off, such as printing, downloads, new tabs, new windows
 * or blocked popups, hide their items before CallShow is reached.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;

internal sealed class ContextMenuBuilder : ContextMenuOptions
{
    public ContextMenuBuilder(IBrowser browser, GarmeVanConfig configuration)
    {
        // The cast assumes the browser's Settings object is a BrowserConfig; any other type throws
        // here.
        BrowserConfig settings = (BrowserConfig)browser.Settings;
        bool allowNewTabs = browser.AllowNewTabs;
        bool allowNewWindows = browser.AllowNewWindows;
        bool popupsAllowed = settings.PopupHandling != BrowserPopupHandling.Block;
        BrowserContextMenuConfig contextMenu = settings.ContextMenu;
        // A missing ShowToolBar value counts as false, so CallShow then ignores the button states.
        bool showAll = settings.Ui.ShowToolBar.GetValueOrDefault();
        BrowserUiConfig ui = settings.Ui;

        // The button settings read with .Value must hold a value here, or reading them throws.
        ShowBack = CallShow(contextMenu.ShowBack, showAll, ui.ShowBackButton.Value);
        ShowForward = CallShow(contextMenu.ShowForward, showAll, ui.ShowForwardButton.Value);
        ShowReload = CallShow(contextMenu.ShowReload, showAll, ui.ShowReloadButton.Value);
        ShowPrint = configuration.Printing.Enabled && CallShow(contextMenu.ShowPrint, showAll, ui.ShowPrintButton.Value);
        // Search depends on popups being allowed, and counts as present when either the tab bar or
        // the new-window button is shown.
        ShowSearch = popupsAllowed && CallShow(contextMenu.ShowSearch, showAll, ui.ShowTabBar.Value || ui.ShowNewWindowButton.Value);
        ShowOpenLinkInNewWindow = allowNewWindows && CallShow(contextMenu.ShowOpenLinkInNewWindow, showAll, ui.ShowNewWindowButton.Value);
        ShowOpenLinkInNewTab = allowNewTabs && CallShow(contextMenu.ShowOpenLinkInNewTab, showAll, ui.ShowTabBar.Value);
        ShowDownload = configuration.Downloads.Enabled && CallShow(contextMenu.ShowDownload, showAll, ui.ShowDownloadsButton.GetValueOrDefault());
        ShowOpenImageInNewTab = allowNewTabs && CallShow(contextMenu.ShowOpenImageInNewTab, showAll, ui.ShowTabBar.Value);
        // Editing and copy items have no toolbar button, so passing true lets them show whenever
        // the toolbar is on and the state is neither True nor False.
        ShowCopyImage = CallShow(contextMenu.ShowCopyImage, showAll, true);
        ShowCopy = CallShow(contextMenu.ShowCopy, showAll, true);
        ShowCut = CallShow(contextMenu.ShowCut, showAll, true);
        ShowPaste = CallShow(contextMenu.ShowPaste, showAll, true);
        ShowDelete = CallShow(contextMenu.ShowDelete, showAll, true);
        ShowSelectAll = CallShow(contextMenu.ShowSelectAll, showAll, true);
        ShowUndo = CallShow(contextMenu.ShowUndo, showAll, true);
        ShowRedo = CallShow(contextMenu.ShowRedo, showAll, true);
    }

    /// <summary>
    /// An explicit True or False always wins. Otherwise, with the toolbar off, only
    /// UseToolbarButtonStateOrTrue gives true, and a null state gives false. With the toolbar on,
    /// the result follows the button: a hidden back button with a null state gives false.
    /// </summary>
    private bool CallShow(BrowserContextMenuState? state, bool showAll, bool toolbarButtonShown)
    {
        if (state == BrowserContextMenuState.True)
        {
            return true;
        }

        if (state == BrowserContextMenuState.False)
        {
            return false;
        }

        if (!showAll)
        {
            return state == BrowserContextMenuState.UseToolbarButtonStateOrTrue;
        }

        return toolbarButtonShown;
    }
}

using System.Collections.Generic;
using Microsoft.Web.WebView2.Core;

/// <summary>One section of a tab's context menu: the items of one category, separated from the next.</summary>
internal sealed class ContextMenuGroup
{
    public ContextMenuGroup(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public List<CoreWebView2ContextMenuItem> Items { get; } = new List<CoreWebView2ContextMenuItem>();
}

/// <summary>The browser engine's (Chromium's) command ids of the built-in context-menu items the tab keeps.</summary>
internal enum ContextMenuCommand
{
    Cut = 36000,
    Copy = 36001,
    Paste = 36003,
    ContentContextCopyimage = 50122,
    ContentContextCopy = 50150,
    ContentContextCut = 50151,
    ContentContextPaste = 50152,
    ContentContextDelete = 50153,
    ContentContextSelectall = 50154,
    ContentContextUndo = 50155,
    ContentContextRedo = 50156
}

/*
 * A single RPC check of whether a window matches a UIAutomationElementFilter.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.uiAutomationElements")]
public interface IUIAutomationElements
{
    [RPC]
    bool IsMatching(IWindow window, UIAutomationElementFilter filter);
}

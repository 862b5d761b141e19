/*
 * RPC contract for showing the debug window and its dev-tools window, with an event for each
 * visibility change.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Debug
{
  [RPC(LifeTimeName = "garmeVan.debug")]
  public interface IDebug
  {
    #region Public Properties

    [RPC] bool IsDebugWindowVisible { get; set; }
    /// <summary>
    /// Marked one-way, unlike IsDebugWindowVisible.
    /// </summary>
    [RPC(IsOneWay = true)] bool IsDebugDevToolsWindowVisible { get; set; }

    #endregion Public Properties

    #region Public Events

    [RPC] event DebugWindowVisibilityChangedEventHandler DebugWindowVisibilityChanged;
    [RPC] event DebugDevToolsWindowVisibilityChangedEventHandler DebugDevToolsWindowVisibilityChanged;

    #endregion Public Events
  }
}

/*
 * Window handler for WindowBlockRule that reports blocked windows by title, class name and raw
 * handle. It adds settings for the number of close attempts and the delay before a newly created
 * window is checked.
 */
using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.blocker")]
public interface IWindowBlocker : IWindowHandler<WindowBlockRule>
{
    [RPC]
    event WindowBlockedEventHandler Blocked;

    [RPC]
    uint MaxNumberOfCloseTries { get; set; }

    [RPC]
    float CheckAfterCreationDelayInSeconds { get; set; }
}

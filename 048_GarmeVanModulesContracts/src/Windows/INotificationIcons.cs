/*
 * Collection of notification icons over RPC, with events for an icon being added or destroyed.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.notificationIcons")]
public interface INotificationIcons
{
    [RPC]
    INotificationIcon[] All { get; }


    [RPC]
    event NotificationIconEventHandler Added;


    [RPC]
    event NotificationIconEventHandler Destroyed;
}

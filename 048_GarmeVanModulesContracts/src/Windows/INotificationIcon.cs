/*
 * Describes a notification-area icon as a lifetime-aware RPC object. It exposes visibility,
 * tooltip, icon image as a data URI and its owning window, and it accepts click actions. Each
 * changing property has its own event, whose generic handler passes the new value typed to match
 * the property.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.notificationIcons.icon")]
public interface INotificationIcon : IRPCLifeTimeAwareInstance
{
    [RPC]
    bool IsVisible { get; }

    [RPC]
    string Tooltip { get; }

    [RPC]
    string IconDataUri { get; }

    [RPC(CacheType = CacheType.ONCE_PER_COMMAND)]
    IWindow Window { get; }


    /// <summary>
    /// The action is one of the NotificationIconAction values: left, right or double click.
    /// </summary>
    [RPC]
    void PerformAction(NotificationIconAction action);


    [RPC]
    event NotificationIconChangedEventHandler<string> TooltipChanged;


    [RPC]
    event NotificationIconChangedEventHandler<bool> IsVisibleChanged;


    [RPC]
    event NotificationIconChangedEventHandler<string> IconDataUriChanged;
}

/*
 * Checks a notification icon against an optional tooltip pattern and an optional window filter;
 * each criterion that is set must pass.
 */
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Windows;

namespace GarmeVan.Modules.Contracts.Windows
{
    public static class NotificationIconFilterExtension
    {
        public static bool IsMatching(this NotificationIconFilter that, INotificationIcon notificationIcon,
            IChildWindowEnumerator childWindowEnumerator)
        {
            // When a TooltipScanner is set, an icon with no tooltip is rejected rather than
            // skipped.
            if (that.TooltipScanner != null)
                if (notificationIcon.Tooltip == null || !that.TooltipScanner.IsMatch(notificationIcon.Tooltip))
                    return false;

            // Likewise, a set WindowFilter rejects icons with no window; unset criteria pass, so a
            // filter with neither set accepts every icon.
            if (that.WindowFilter != null)
                if (notificationIcon.Window == null ||
                    !that.WindowFilter.IsMatching(notificationIcon.Window, childWindowEnumerator))
                    return false;

            return true;
        }
    }
}

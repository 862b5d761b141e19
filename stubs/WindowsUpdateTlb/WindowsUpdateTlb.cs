// Stand-in for the interop assembly of the Windows Update Agent type library (wuapi.dll): the automatic-update settings
// that 044 OsHelper reads from the COM object "Microsoft.Update.AutoUpdate" (dispatch interfaces, members bound by name).
using System.Runtime.InteropServices;

namespace WindowsUpdateTlb
{
    [ComImport, Guid("673425BF-C082-4C7C-BDFD-569464B8E0CE"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAutomaticUpdates
    {
        IAutomaticUpdatesSettings Settings { get; }
    }

    [ComImport, Guid("2EE48F22-AF3C-405F-8970-F71BE12EE9A2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAutomaticUpdatesSettings
    {
        AutomaticUpdatesNotificationLevel NotificationLevel { get; }
    }

    public enum AutomaticUpdatesNotificationLevel
    {
        aunlNotConfigured = 0,
        aunlDisabled = 1,
        aunlNotifyBeforeDownload = 2,
        aunlNotifyBeforeInstallation = 3,
        aunlScheduledInstallation = 4,
    }
}

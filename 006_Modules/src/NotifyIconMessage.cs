/*
 * Pairs a notify-icon data record with the shell notify-icon message it is sent with.
 */
using Vanara.PInvoke;

internal sealed class NotifyIconMessage
{
    public INotifyIconData NotifyIconData { get; set; }

    public Shell32.NIM Message { get; set; }

    public NotifyIconMessage(INotifyIconData notifyIconData, Shell32.NIM message)
    {
        NotifyIconData = notifyIconData;
        Message = message;
    }
}

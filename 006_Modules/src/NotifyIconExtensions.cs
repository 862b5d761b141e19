/*
 * Helpers for shell notification-icon data. One formats an icon record for logging. The other
 * decodes a raw WM_COPYDATA payload into a notification message. Decoding checks the copy-data tag
 * and a header marker. It then picks one of four structure layouts by the size the header
 * declares. Any mismatch yields null instead of an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Vanara.PInvoke;
using static Vanara.PInvoke.Shell32;

internal static class NotifyIconExtensions
{
    public static string ToStringEx(this INotifyIconData data)
    {
        object[] args = new object[5]
        {
            data.Hwnd,
            null,
            data.Flags,
            data.Tip,
            data.State
        };
        // When the NIF_GUID flag is set the icon is identified by its GUID, otherwise by its
        // numeric ID; the chosen one fills format slot 1.
        bool hasGuid = (data.Flags & NIF.NIF_GUID) == NIF.NIF_GUID;
        object identifier;
        if (!hasGuid)
        {
            identifier = data.ID.ToString();
        }
        else
        {
            identifier = data.GuidItem.ToString();
        }

        args[1] = identifier;
        return string.Format(StringResolver.GetString(-1889650550), args);
    }

    public static NotifyIconMessage ConstructNotifyIconData(in CopyDataStruct copyData)
    {
        // Payloads with any dwData other than 1 or a different header marker are not treated as
        // icon data and return null.
        if (copyData.dwData.ToInt64() != 1)
        {
            return null;
        }

        NotifyIconDataHeader header = Marshal.PtrToStructure<NotifyIconDataHeader>(copyData.lpData);
        if (header.dwUnknown != 880096291)
        {
            return null;
        }

        INotifyIconData data = ReadNotifyIconData(copyData.lpData, header.cbSize);
        if (data == null)
        {
            return null;
        }

        return new NotifyIconMessage(data, (NIM)header.dwMessage);
    }

    private static INotifyIconData ReadNotifyIconData(IntPtr pointer, uint size)
    {
        // Layouts are tried in this order and the first match wins. A size at least as big as a
        // layout matches it, so a large payload is read with whichever layout is tested first.
        if (MatchesSize<NotifyIconData3>(size))
        {
            return Marshal.PtrToStructure<NotifyIconDataWrapper>(pointer).nid;
        }

        if (MatchesSize<NotifyIconData2>(size))
        {
            return Marshal.PtrToStructure<NotifyIconDataWrapperV3>(pointer).nid;
        }

        if (MatchesSize<NotifyIconData>(size))
        {
            return Marshal.PtrToStructure<NotifyIconDataWrapperV2>(pointer).nid;
        }

        if (MatchesSize<NotifyIconDataStruct>(size))
        {
            return Marshal.PtrToStructure<NotifyIconDataWrapperV1>(pointer).nid;
        }

        return null;
    }

    /// <summary>
    /// A size matches a layout if it equals the offset of any of three named fields in T, or is at
    /// least T's full marshalled size.
    /// </summary>
    private static bool MatchesSize<T>(uint size)
    {
        IntPtr intPtr = Marshal.OffsetOf<T>(StringResolver.GetString(-1889650460));
        long value = intPtr.ToInt64();
        intPtr = Marshal.OffsetOf<T>(StringResolver.GetString(-1889650433));
        long value2 = intPtr.ToInt64();
        intPtr = Marshal.OffsetOf<T>(StringResolver.GetString(-1889650446));
        long value3 = intPtr.ToInt64();
        int structSize = Marshal.SizeOf<T>();
        if (size != value && size != value2 && size != value3)
        {
            return size >= structSize;
        }

        return true;
    }
}

/*
 * Builds the unmanaged structures passed to printer change notifications. Each builder collects
 * 16-bit field codes for one notification type. The first AddField call fixes that type as printer
 * or job, and later calls must agree with it. Get copies the fields into newly allocated unmanaged
 * memory. CreatePrinterNotifyOptions lays out the Get result of every builder as one contiguous
 * array under a version-2 options header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

internal sealed class PrinterNotifyOptionsBuilder
{
    /// <summary>
    /// Stays null until the first AddField; Get throws while it is null, so a builder with no
    /// fields can't produce a type block.
    /// </summary>
    private WinSpool.NOTIFY_TYPE? notifyType;

    private readonly List<short> fields = new List<short>();

    public WinSpool.PRINTER_NOTIFY_OPTIONS_TYPE Get()
    {
        if (!notifyType.HasValue)
        {
            throw new InvalidOperationException(StringResolver.GetString(-1889631371));
        }

        // Each field takes two bytes: with three fields, six bytes are allocated and values are
        // written at offsets 0, 2 and 4.
        int fieldSize = Marshal.SizeOf<short>();
        WinSpool.PRINTER_NOTIFY_OPTIONS_TYPE result = new WinSpool.PRINTER_NOTIFY_OPTIONS_TYPE
        {
            Type = notifyType.Value,
            Count = (uint)fields.Count,
            pFields = Marshal.AllocHGlobal(fieldSize * fields.Count)
        };
        for (int i = 0; i < fields.Count; i++)
        {
            Marshal.WriteInt16(result.pFields, fieldSize * i, fields[i]);
        }

        return result;
    }

    public void AddField(WinSpool.PRINTER_NOTIFY_FIELD field)
    {
        if (!notifyType.HasValue)
        {
            notifyType = WinSpool.NOTIFY_TYPE.PRINTER_NOTIFY_TYPE;
        }
        else if (notifyType != WinSpool.NOTIFY_TYPE.PRINTER_NOTIFY_TYPE)
        {
            throw new InvalidOperationException(string.Format(StringResolver.GetString(-1889631322), notifyType));
        }

        // Adding the same field twice throws ArgumentException, so each code appears once in the
        // array.
        if (fields.Contains((short)field))
        {
            throw new ArgumentException(string.Format(StringResolver.GetString(-1889631345), field));
        }

        fields.Add((short)field);
    }

    public void AddField(WinSpool.JOB_NOTIFY_FIELD field)
    {
        if (!notifyType.HasValue)
        {
            notifyType = WinSpool.NOTIFY_TYPE.JOB_NOTIFY_TYPE;
        }
        else if (notifyType != WinSpool.NOTIFY_TYPE.JOB_NOTIFY_TYPE)
        {
            // Mixing job fields into a printer-typed builder, or the reverse, throws
            // InvalidOperationException.
            throw new InvalidOperationException(string.Format(StringResolver.GetString(-1889631322), notifyType));
        }

        if (fields.Contains((short)field))
        {
            throw new ArgumentException(string.Format(StringResolver.GetString(-1889631345), field));
        }

        fields.Add((short)field);
    }

    public static WinSpool.PRINTER_NOTIFY_OPTIONS CreatePrinterNotifyOptions(
        WinSpool.PRINTER_NOTIFY_OPTIONS_FLAG flags,
        params PrinterNotifyOptionsBuilder[] builders)
    {
        return CreatePrinterNotifyOptions(builders, flags);
    }

    public static WinSpool.PRINTER_NOTIFY_OPTIONS CreatePrinterNotifyOptions(
        IEnumerable<PrinterNotifyOptionsBuilder> builders,
        WinSpool.PRINTER_NOTIFY_OPTIONS_FLAG flags = 0)
    {
        int typeSize = Marshal.SizeOf<WinSpool.PRINTER_NOTIFY_OPTIONS_TYPE>();
        // builders is enumerated twice, once to count and once to fill, so it must yield the same
        // sequence both times.
        int count = builders.Count();
        WinSpool.PRINTER_NOTIFY_OPTIONS result = new WinSpool.PRINTER_NOTIFY_OPTIONS
        {
            Version = 2u,
            Count = (uint)count,
            Flags = flags,
            pTypes = Marshal.AllocHGlobal(count * typeSize)
        };
        long address = result.pTypes.ToInt64();
        foreach (PrinterNotifyOptionsBuilder item in builders)
        {
            // fDeleteOld is false because the target memory was just allocated and holds no
            // earlier structure. Each builder's field block is allocated inside this Get call.
            Marshal.StructureToPtr(item.Get(), new IntPtr(address), fDeleteOld: false);
            address += typeSize;
        }

        return result;
    }
}

// Stand-in for the Vanara.PInvoke.WinSpool package (not served by NuGet here): the winspool.drv functions,
// structures and constants that GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows spooler: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class WinSpool
    {
        private const string Lib = "winspool.drv";

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenPrinter(string pPrinterName, out SafeHPRINTER phPrinter, PRINTER_DEFAULTS pDefault = null);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetDefaultPrinter(string pszPrinter);

        [DllImport(Lib, SetLastError = true)]
        public static extern SafeHPRINTERCHANGENOTIFICATION FindFirstPrinterChangeNotification(SafeHPRINTER hPrinter, PRINTER_CHANGE fdwFilter, PRINTER_NOTIFY_CATEGORY fdwOptions, ref PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindNextPrinterChangeNotification(SafeHPRINTERCHANGENOTIFICATION hChange, out PRINTER_CHANGE pdwChange, IntPtr pPrinterNotifyOptions, out SafePRINTER_NOTIFY_INFO ppPrinterNotifyInfo);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindNextPrinterChangeNotification(SafeHPRINTERCHANGENOTIFICATION hChange, out PRINTER_CHANGE pdwChange, in PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions, out SafePRINTER_NOTIFY_INFO ppPrinterNotifyInfo);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindClosePrinterChangeNotification(SafeHPRINTERCHANGENOTIFICATION hChange);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FreePrinterNotifyInfo(IntPtr pPrinterNotifyInfo);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class PRINTER_DEFAULTS
        {
            public string pDatatype;
            public IntPtr pDevMode;
            public uint DesiredAccess;
        }

        public class SafeHPRINTER : SafeHandle
        {
            public SafeHPRINTER() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => ClosePrinter(handle);
        }

        public class SafeHPRINTERCHANGENOTIFICATION : SafeHandle
        {
            public SafeHPRINTERCHANGENOTIFICATION() : base(IntPtr.Zero, false) { }
            public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);
            protected override bool ReleaseHandle() => true;
        }

        /// <summary>A PRINTER_NOTIFY_INFO buffer handed out by the spooler; read through the explicit conversion.</summary>
        public class SafePRINTER_NOTIFY_INFO : SafeHandle
        {
            public SafePRINTER_NOTIFY_INFO() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            public bool IsNull => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => FreePrinterNotifyInfo(handle);

            public static explicit operator PRINTER_NOTIFY_INFO(SafePRINTER_NOTIFY_INFO info)
            {
                var ptr = info.DangerousGetHandle();
                var result = new PRINTER_NOTIFY_INFO
                {
                    Version = (uint)Marshal.ReadInt32(ptr, 0),
                    Flags = (uint)Marshal.ReadInt32(ptr, 4),
                };
                var count = Marshal.ReadInt32(ptr, 8);
                var size = Marshal.SizeOf<PRINTER_NOTIFY_INFO_DATA>();
                var first = new IntPtr(ptr.ToInt64() + (IntPtr.Size == 8 ? 16 : 12));
                result.aData = new PRINTER_NOTIFY_INFO_DATA[count];
                for (var i = 0; i < count; i++)
                    result.aData[i] = Marshal.PtrToStructure<PRINTER_NOTIFY_INFO_DATA>(new IntPtr(first.ToInt64() + i * size));
                return result;
            }
        }

        public struct PRINTER_NOTIFY_INFO
        {
            public uint Version;
            public uint Flags;
            public PRINTER_NOTIFY_INFO_DATA[] aData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PRINTER_NOTIFY_INFO_DATA
        {
            public NOTIFY_TYPE Type;
            public ushort Field;
            public uint Reserved;
            public uint Id;
            public NOTIFY_DATA NotifyData;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct NOTIFY_DATA
        {
            [FieldOffset(0)] public uint adwData0;
            [FieldOffset(4)] public uint adwData1;
            [FieldOffset(0)] public NOTIFY_DATA_BUFFER Data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NOTIFY_DATA_BUFFER
        {
            public uint cbBuf;
            public IntPtr pBuf;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PRINTER_NOTIFY_OPTIONS
        {
            public uint Version;
            public PRINTER_NOTIFY_OPTIONS_FLAG Flags;
            public uint Count;
            public IntPtr pTypes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PRINTER_NOTIFY_OPTIONS_TYPE
        {
            public NOTIFY_TYPE Type;
            public ushort Reserved0;
            public uint Reserved1;
            public uint Reserved2;
            public uint Count;
            public IntPtr pFields;
        }

        public enum NOTIFY_TYPE : ushort
        {
            PRINTER_NOTIFY_TYPE = 0,
            JOB_NOTIFY_TYPE = 1,
        }

        [Flags]
        public enum PRINTER_NOTIFY_OPTIONS_FLAG : uint
        {
            PRINTER_NOTIFY_OPTIONS_REFRESH = 1,
        }

        [Flags]
        public enum PRINTER_NOTIFY_CATEGORY : uint
        {
            PRINTER_NOTIFY_CATEGORY_ALL = 0x1000,
            PRINTER_NOTIFY_CATEGORY_3D = 0x2000,
        }

        [Flags]
        public enum PRINTER_CHANGE : uint
        {
            PRINTER_CHANGE_ADD_JOB = 0x100,
            PRINTER_CHANGE_SET_JOB = 0x200,
            PRINTER_CHANGE_DELETE_JOB = 0x400,
            PRINTER_CHANGE_WRITE_JOB = 0x800,
            PRINTER_CHANGE_JOB = 0xFF00,
        }

        public enum PRINTER_NOTIFY_FIELD : ushort
        {
            PRINTER_NOTIFY_FIELD_SERVER_NAME, PRINTER_NOTIFY_FIELD_PRINTER_NAME, PRINTER_NOTIFY_FIELD_SHARE_NAME, PRINTER_NOTIFY_FIELD_PORT_NAME,
            PRINTER_NOTIFY_FIELD_DRIVER_NAME, PRINTER_NOTIFY_FIELD_COMMENT, PRINTER_NOTIFY_FIELD_LOCATION, PRINTER_NOTIFY_FIELD_DEVMODE,
            PRINTER_NOTIFY_FIELD_SEPFILE, PRINTER_NOTIFY_FIELD_PRINT_PROCESSOR, PRINTER_NOTIFY_FIELD_PARAMETERS, PRINTER_NOTIFY_FIELD_DATATYPE,
            PRINTER_NOTIFY_FIELD_SECURITY_DESCRIPTOR, PRINTER_NOTIFY_FIELD_ATTRIBUTES, PRINTER_NOTIFY_FIELD_PRIORITY, PRINTER_NOTIFY_FIELD_DEFAULT_PRIORITY,
            PRINTER_NOTIFY_FIELD_START_TIME, PRINTER_NOTIFY_FIELD_UNTIL_TIME, PRINTER_NOTIFY_FIELD_STATUS, PRINTER_NOTIFY_FIELD_STATUS_STRING,
            PRINTER_NOTIFY_FIELD_CJOBS, PRINTER_NOTIFY_FIELD_AVERAGE_PPM, PRINTER_NOTIFY_FIELD_TOTAL_PAGES, PRINTER_NOTIFY_FIELD_PAGES_PRINTED,
            PRINTER_NOTIFY_FIELD_TOTAL_BYTES, PRINTER_NOTIFY_FIELD_BYTES_PRINTED,
        }

        public enum JOB_NOTIFY_FIELD : ushort
        {
            JOB_NOTIFY_FIELD_PRINTER_NAME, JOB_NOTIFY_FIELD_MACHINE_NAME, JOB_NOTIFY_FIELD_PORT_NAME, JOB_NOTIFY_FIELD_USER_NAME,
            JOB_NOTIFY_FIELD_NOTIFY_NAME, JOB_NOTIFY_FIELD_DATATYPE, JOB_NOTIFY_FIELD_PRINT_PROCESSOR, JOB_NOTIFY_FIELD_PARAMETERS,
            JOB_NOTIFY_FIELD_DRIVER_NAME, JOB_NOTIFY_FIELD_DEVMODE, JOB_NOTIFY_FIELD_STATUS, JOB_NOTIFY_FIELD_STATUS_STRING,
            JOB_NOTIFY_FIELD_SECURITY_DESCRIPTOR, JOB_NOTIFY_FIELD_DOCUMENT, JOB_NOTIFY_FIELD_PRIORITY, JOB_NOTIFY_FIELD_POSITION,
            JOB_NOTIFY_FIELD_SUBMITTED, JOB_NOTIFY_FIELD_START_TIME, JOB_NOTIFY_FIELD_UNTIL_TIME, JOB_NOTIFY_FIELD_TIME,
            JOB_NOTIFY_FIELD_TOTAL_PAGES, JOB_NOTIFY_FIELD_PAGES_PRINTED, JOB_NOTIFY_FIELD_TOTAL_BYTES, JOB_NOTIFY_FIELD_BYTES_PRINTED,
        }

        [Flags]
        public enum JOB_STATUS : uint
        {
            JOB_STATUS_PAUSED = 0x1, JOB_STATUS_ERROR = 0x2, JOB_STATUS_DELETING = 0x4, JOB_STATUS_SPOOLING = 0x8,
            JOB_STATUS_PRINTING = 0x10, JOB_STATUS_OFFLINE = 0x20, JOB_STATUS_PAPEROUT = 0x40, JOB_STATUS_PRINTED = 0x80,
            JOB_STATUS_DELETED = 0x100, JOB_STATUS_BLOCKED_DEVQ = 0x200, JOB_STATUS_USER_INTERVENTION = 0x400, JOB_STATUS_RESTART = 0x800,
            JOB_STATUS_COMPLETE = 0x1000, JOB_STATUS_RETAINED = 0x2000, JOB_STATUS_RENDERING_LOCALLY = 0x4000,
        }
    }
}

using System.Runtime.InteropServices;

namespace GarmeVan.Modules.Devices.Native
{
    /// <summary>
    /// The calls of the scanner library (pdiscan) that <see cref="PdiScannerDevice" /> makes, and its callbacks.
    /// The library's file name is not in the repository; "pdiscan" names it after its enumerations.
    /// </summary>
    public static class PdiScanWrap
    {
        private const string Library = "pdiscan";

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PageEjectCallback(int context, ref pd_eject_directions direction, nint userData);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PageEndCallback(int context, nint firstPointer, nint secondPointer, ref int value, nint userData);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PageProcessedDataCallback(int context, pd_page_types pageType, pd_process_types processType, int firstValue, int secondValue, int dataLength, nint data, pd_buffer_types bufferType, nint userData);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ScanningErrorCallback(pdiscan_errors error, string message, nint userData);

        [DllImport(Library)]
        public static extern pdiscan_errors PdAllocateScanningHandle(out nint scanningHandle, out nint capability);

        [DllImport(Library)]
        public static extern pdiscan_errors PdDeallocateScanningHandle(nint scanningHandle);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        public static extern pdiscan_errors PdConnectToScanner(nint scanningHandle, string scanner, int flags);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        public static extern pdiscan_errors PdResetScanner(nint scanningHandle, string scanner, int flags);

        [DllImport(Library)]
        public static extern pdiscan_errors PdEnableFeeder(nint scanningHandle);

        [DllImport(Library)]
        public static extern pdiscan_errors PdDisableFeeder(nint scanningHandle);

        [DllImport(Library)]
        public static extern pdiscan_errors PdEjectDocument(nint scanningHandle, int direction);

        [DllImport(Library)]
        public static extern pdiscan_errors PdSetTagLong(nint scanningHandle, int tag, int value);

        [DllImport(Library)]
        public static extern pdiscan_errors PdInstallCallback(nint scanningHandle, pd_callback_types type, PageEndCallback callback, nint userData);

        [DllImport(Library)]
        public static extern pdiscan_errors PdInstallCallback(nint scanningHandle, pd_callback_types type, PageEjectCallback callback, nint userData);

        [DllImport(Library)]
        public static extern pdiscan_errors PdInstallCallback(nint scanningHandle, pd_callback_types type, ScanningErrorCallback callback, nint userData);

        [DllImport(Library)]
        public static extern pdiscan_errors PdInstallCallback(nint scanningHandle, pd_callback_types type, PageProcessedDataCallback callback, nint userData);

        [DllImport(Library)]
        public static extern pdiscan_errors PdGetErrorShortDescription(nint scanningHandle, pdiscan_errors error, nint description);

        [DllImport(Library)]
        public static extern pdiscan_errors PdGetErrorLongDescription(nint scanningHandle, pdiscan_errors error, nint description);

        [DllImport(Library)]
        public static extern pdiscan_errors PdGetErrorExtraInfo(nint scanningHandle, nint extraInfo);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        public static extern pdiscan_errors PdLoadImageFromDisk(string filePath, out nint imageHandle);

        [DllImport(Library)]
        public static extern pdiscan_errors PdReleaseImageHandle(nint imageHandle);

        [DllImport(Library)]
        public static extern pdiscan_errors PdImprintDocument(nint scanningHandle, pd_imprint_types type, nint image, ref PD_IMPRINT_SETUP setup);

        [DllImport(Library, CharSet = CharSet.Ansi)]
        public static extern pdiscan_errors PdImprintDocument(nint scanningHandle, pd_imprint_types type, string text, ref PD_IMPRINT_SETUP setup);
    }
}

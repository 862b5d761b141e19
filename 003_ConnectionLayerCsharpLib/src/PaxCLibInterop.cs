/*
 * Declares the managed entry points for a native adapter library, binding each method by name to
 * an exported function of Connection.Layer.C.Lib.dll, nearly all with the cdecl convention. The
 * class keeps no state of its own, so any required order of calls, such as startup before
 * connecting, is enforced natively or by callers. Operation calls such as payment, refund or the
 * totals requests return nothing. Their outcomes are read through separate getters that return raw
 * native pointers, plain int codes, or fill caller-supplied buffers and objects. Strings go out as
 * null-terminated ANSI text, and zero-terminated byte buffers can be decoded with
 * Helper.BytesToString.
 */
using System;
using System.Runtime.InteropServices;
using Connection.Layer.Csharp.Lib.src.Model;

namespace Connection.Layer.Csharp.Lib
{
    /// <summary>
    /// All members are static and internal, so only code in this assembly can call them. The native
    /// library is loaded on the first call to any member, so a missing DLL or export shows up at
    /// that call as DllNotFoundException or EntryPointNotFoundException, not when the class is
    /// first referenced.
    /// </summary>
    public class PaxCLibInterop
    {
        #region Library Methods

        /// <summary>
        /// No EntryPoint is set, so the exported symbol looked up is exactly the method name;
        /// renaming any method here changes which native function is bound. Cdecl means the caller
        /// removes the arguments from the stack, which has to agree with how the C functions are
        /// compiled.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_reboot();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_startup();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_shutdown();

        /// <summary>
        /// With no CharSet given, the string is marshalled as ANSI: a temporary null-terminated
        /// copy is passed and released after the call, so the native side has to copy the text if
        /// it keeps it. [In] only restates the default direction.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_setUserID([In] string userId);

        /// <summary>
        /// Returns a C int rather than a bool, so callers test the value themselves; which values
        /// occur is decided by the native code.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_isStartedUp();

        /// <summary>
        /// The request object is marshalled according to its own layout attributes, so
        /// ConnectRequest's field order, types and sizes must mirror the native struct exactly or
        /// the native side reads misaligned data.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_connectPos(ConnectRequest connectRequest);

        /// <summary>
        /// Returns a bare int event code; this layer does no translation or range check on it.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getEvent();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_disconnectPos();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getCurrentPos();

        /// <summary>
        /// The caller allocates the array and chooses its length; no size is passed, so the buffer
        /// has to be large enough for the longest text the native side writes, terminator included.
        /// [Out] makes the marshaller copy the written bytes back into the managed array.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_getSoftwareVersion([Out] byte[] softwareVersion);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_getPosSoftwareVersion([Out] byte[] posSoftwareVersion);

        /// <summary>
        /// [Out] marks posInfo as storage the native call fills in, so the caller passes a
        /// constructed PosInfo and reads its fields after the call returns.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_getPosInfo([Out] PosInfo posInfo);

        /// <summary>
        /// The return value is read as a 64-bit C# long, and tid is another caller-sized output
        /// buffer following the same pattern as the version getters.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long MobilePosAdapter_getTIDAbilitation([Out] byte[] tid);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getPosStatus();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_getPosId([Out] byte[] posId);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_getTerminalId([Out] byte[] terminalId);

        /// <summary>
        /// The result comes back as a raw IntPtr: the marshaller neither converts nor frees that
        /// memory. Callers must decode it themselves, for example with Marshal.PtrToStructure or
        /// Marshal.PtrToStringAnsi, and respect the native library's rules on how long it stays
        /// valid.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll")]
        internal static extern IntPtr MobilePosAdapter_getTransactionResult();

        /// <summary>
        /// Returns void, so this call gives no status back directly; the outcome is read through
        /// other calls, such as getPaymentResult or getEvent. amount is a 32-bit signed int, so
        /// values above 2,147,483,647 cannot be passed.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_payment(string terminalId, int amount, string idtrx, int onlineFlag, string addDataField47, string addDataField48);

        /// <summary>
        /// Marshalling is purely positional, so argument order must match the C prototype: swapping
        /// amount and cashbackAmount, both int, would still compile and bind, yet each value would
        /// reach the other parameter.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_cashback(string terminalId, int amount, int cashbackAmount, string idtrx, string payTechFilter, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_refund(string terminalId, int amount, string idtrx);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_preAuthorization(string terminalId, int amount, string idtrx, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_integrativeAuthorization(string terminalId, int amount, string idtrx, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_closePreAuthorization(string terminalId, int amount, string idtrx, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_mitPreAuthorization(string terminalId, int amount, string idtrx, int operationType, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_hostTotals(string terminalId);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_localTotals(string terminalId);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_dailyTotals(string terminalId);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_dataAcquisition(DataAcquisitionRequest dataAcquisitionRequest);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_cardInteraction(string cardInteractionCommand);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_cardInteractionRequest(CardInteractionRequest cardInteractionRequest);

        /// <summary>
        /// Same raw-pointer pattern as getTransactionResult; the caller decodes the memory.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getDataAcquisitionResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getPosWifiOpResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getStatusMessageResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getCardInteractionResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getCardInteractionResultAscii();

        /// <summary>
        /// opOptions is passed as a plain int whose meaning is defined natively; posWifiAPconn is
        /// marshalled by its own layout, which must match the native struct.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_posWiFiOpReq(int opOptions, PosWifiAPconn posWifiAPconn);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_sendFileRequestToPos(string filePath, int fileType, string fileOwner);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_customizedPayment(int amount, string idtrx);

        /// <summary>
        /// This call and the next pass a value into the native library rather than fetching one: an
        /// amount here and an int result in the next.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_onCustomizedPaymentStarted(int amount);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_onCustomizedPaymentStopped(int result);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_reversePaymentExt(string terminalId, string paymentIdTrx, string idtrx, string field47, string field48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_reversePayment(string terminalId, string paymentIdTrx, string idtrx);

        /// <summary>
        /// data is marshalled by its own layout between idtrx and field47, so
        /// RetroactiveReversalData must mirror the native struct and keep this position in the
        /// argument list.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_reverseReactivePayment(string terminalId, string paymentIdTrx, string idtrx, RetroactiveReversalData data, string field47, string field48);

        /// <summary>
        /// bankHost is marshalled by its own layout, while tidFlags travels as an ANSI string
        /// rather than a number.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_dll(string terminalId, BankHost bankHost, string idtrx, string tidFlags);

        /// <summary>
        /// Takes no arguments, so which operation it targets is decided inside the native library.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_cancelTransaction();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_closeSession(string terminalId);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getLastTransactionResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_posSoftwareUpdate(string filePath);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_posSoftwareUpdateReq(string msgToShow, int updateOpt, TmsHost tmsHost);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_posGetSoftwareUpdateInfo();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_posSoftwareUpdatePDM(string updateKitFilename, string msgToShow, int updateOpt);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_showPosMenu();

        /// <summary>
        /// The connection error comes back as a plain int with no mapping in this layer.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getConnectionError();

        /// <summary>
        /// Unlike the IntPtr getters, this one fills a caller-supplied Receipt object and also
        /// returns an int.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getServiceOperationReceipt(Receipt receipt);

        /// <summary>
        /// Returns an int code directly instead of a pointer to decode.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MobilePosAdapter_getPosSoftwareUpdateResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getRebootResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getRefundResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getDllResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getPaymentResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getPreAuthorizationResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getReversalResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getTotalResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getCloseSessionResult();

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_paymentWithFilter(string terminalId, int amount, string idtrx, string payTechFilter, string addDataField47, string addDataField48);

        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_billPayment(string terminalId, int amount, string idtrx, string addDataField47, string addDataField48);

        /// <summary>
        /// waitCardTimeout and cardType are plain ints; their units and codes are defined by the
        /// native library.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MobilePosAdapter_readNationalCard(string idtrx, int waitCardTimeout, int cardType);

        /// <summary>
        /// Companion to readNationalCard: its data comes back as a raw pointer, decoded by the
        /// caller like the other IntPtr getters.
        /// </summary>
        [DllImport("Connection.Layer.C.Lib.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MobilePosAdapter_getReadNationalCard();

        #endregion
    }
}

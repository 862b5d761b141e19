/*
 * Drives a native POS adapter through async methods. Each operation issues one native call, then
 * reads the adapter's current event every 100 ms until the matching completion event appears, and
 * finally copies the result structure from a native pointer. Startup, Connect, Disconnect and
 * ReadNationalCard wait with a retry limit and report a timeout as false or null. The other
 * waiting operations have no limit and end only on the event or on cancellation. Transaction ids
 * come from a static counter shared by all instances, and the id of the latest payment or cashback
 * is kept so that the reversal methods can name it as the original transaction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connection.Layer.Csharp.Lib.src;
using Connection.Layer.Csharp.Lib.src.Model;

namespace Connection.Layer.Csharp.Lib
{
    /// <summary>
    /// All fields are static and every native call goes through static interop methods, so separate
    /// instances share one transaction counter, one last-payment id and one adapter.
    /// </summary>
    public class PaxLibApi : IDisposable
    {
        /// <summary>
        /// Starts at -1 so that the first PosSetTransactionId call produces 0.
        /// </summary>
        private static int nextTransactionId = -1;
        /// <summary>
        /// Text of the latest generated id; each transaction method reads it right after calling
        /// PosSetTransactionId, so the value belongs to that call only until the next one.
        /// </summary>
        private static string idtrx = "";
        /// <summary>
        /// Set by Payment and PaymentCashback and read by the three reversal methods; a reversal
        /// before any payment sends "0".
        /// </summary>
        private static string lastPaymentIdtrx = "0";

        /// <summary>
        /// Advances the shared counter and stores its decimal text, e.g. -1 becomes 0 and "0" on
        /// the first call, then 1 and "1"; in the default unchecked context the counter wraps from
        /// int.MaxValue to int.MinValue, giving "-2147483648".
        /// </summary>
        private static void PosSetTransactionId()
        {
            nextTransactionId++;
            idtrx = nextTransactionId.ToString();
        }
        
        /// <summary>
        /// Polls MobilePosAdapter_getEvent every 100 ms and returns false once retry polls have
        /// passed without the wait ending, so retry 300 gives roughly 30 s and 6000 roughly 10
        /// minutes.
        /// </summary>
        private async Task<bool> CheckEvent(MobilePosAdapterEvent eventToCheck, bool checkNotEquals, int retry = 300, CancellationToken cancellationToken = default)
        {
            int retryCounter = 0;
            // The first read happens before any delay, so if the adapter already reports the
            // awaited event the method returns true at once.
            int posEvent =  PaxCLibInterop.MobilePosAdapter_getEvent();

            // With checkNotEquals true the loop runs while the event differs from the target, that
            // is, it waits for the target; with false it waits until the event moves away from the
            // target.
            while(checkNotEquals ? eventToCheck != (MobilePosAdapterEvent)posEvent : eventToCheck == (MobilePosAdapterEvent)posEvent)
            {
                // Cancellation is checked once per poll, and Task.Delay gets no token, so a cancel
                // takes effect at the start of the next iteration, up to about 100 ms later, as an
                // OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(100);
                posEvent =  PaxCLibInterop.MobilePosAdapter_getEvent();
                retryCounter++;

                if (retryCounter >= retry)
                {
               
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Same polling rule as CheckEvent but with no retry limit: the task completes only when
        /// the wait condition ends or throws when the token is cancelled, so an adapter that never
        /// reports the event leaves it pending.
        /// </summary>
        private async Task CheckEventNoTimeout(MobilePosAdapterEvent eventToCheck, bool checkNotEquals, CancellationToken cancellationToken = default)
        {
            int posEvent = PaxCLibInterop.MobilePosAdapter_getEvent();

            while (checkNotEquals
                ? eventToCheck != (MobilePosAdapterEvent)posEvent
                : eventToCheck == (MobilePosAdapterEvent)posEvent)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(100);
                posEvent = PaxCLibInterop.MobilePosAdapter_getEvent();
            }
        }
        /// <summary>
        /// Startup treats a return value of 1 as already started.
        /// </summary>
        public int IsStartedUp()
        { 
            return PaxCLibInterop.MobilePosAdapter_isStartedUp();
        }

     
        /// <summary>
        /// Returns true without calling startup again if the adapter already reports 1; otherwise
        /// starts it and waits up to about 30 s for the STARTED event.
        /// </summary>
        public async Task<bool> Startup(CancellationToken cancellationToken = default)
        { 
            if (PaxCLibInterop.MobilePosAdapter_isStartedUp() == 1)
            {
                return true;
            }

            PaxCLibInterop.MobilePosAdapter_startup();
            if (!await CheckEvent(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_STARTED, true, 300, cancellationToken))
            {
               return false;
            }

            return true;
        }

        /// <summary>
        /// Returns immediately; no event is awaited.
        /// </summary>
        public void Shutdown() {
            PaxCLibInterop.MobilePosAdapter_shutdown();
        }
        public void Reboot() {
            PaxCLibInterop.MobilePosAdapter_reboot();
        }
      
        /// <summary>
        /// Passes the request to the adapter and waits up to about 30 s for the POSCONNECTION
        /// event; false means that event did not appear in time.
        /// </summary>
        public async Task<bool> Connect(ConnectRequest connectRequest, CancellationToken cancellationToken = default)
        { 
                PaxCLibInterop.MobilePosAdapter_connectPos(connectRequest);
                if (!await CheckEvent(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_POSCONNECTION, true, 300, cancellationToken))
                {
                   return false;
                }

                return true;
        }

        /// <summary>
        /// Completion is detected by the STATUSCHANGED event, with the same 30 s limit as Connect.
        /// </summary>
        public async Task<bool> Disconnect(CancellationToken cancellationToken = default)
        {
            PaxCLibInterop.MobilePosAdapter_disconnectPos();

            if (!await CheckEvent(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_STATUSCHANGED, true, 300, cancellationToken))
            {
               return false;
            }

            return true;
        }

        public int GetCurrentPos()
        { 
            return PaxCLibInterop.MobilePosAdapter_getCurrentPos();
        }

        /// <summary>
        /// The native call receives the newly created instance, and that same instance is returned.
        /// </summary>
        public PosInfo GetPosInfo()
        { 
            var posInfo = new PosInfo();
            PaxCLibInterop.MobilePosAdapter_getPosInfo(posInfo);
            return posInfo;
        }
        
        public string GetPosId()
        { 
            // Fixed 100-byte buffer that the native call fills; Helper.BytesToString turns it into
            // the returned text.
            byte[] posId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getPosId(posId);
            return Helper.BytesToString(posId);
        }

        public string GetPosTerminalId()
        { 
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            return Helper.BytesToString(terminalId);
        }

        /// <summary>
        /// Order matters: the terminal id is read from the adapter first, a new transaction id is
        /// generated, the command is sent, and only after the DLLCOMPLETED event is the result
        /// pointer copied into a managed DllResult.
        /// </summary>
        public async Task<DllResult> Dll(BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_dll(terminalIdStr, bankHost, idtrx, tidFlags);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_DLLCOMPLETED, true, cancellationToken);
            // PtrToStructure copies the native structure into a new managed value at this moment,
            // so the copy is taken once, after completion.
            return (DllResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getDllResult(), typeof(DllResult));
        }
        
        /// <summary>
        /// Same as Dll but uses the caller's terminal id instead of asking the adapter for it.
        /// </summary>
        public async Task<DllResult> DllWithTid(string terminalId, BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default)
        {
            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_dll(terminalId, bankHost, idtrx, tidFlags);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_DLLCOMPLETED, true, cancellationToken);
            return (DllResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getDllResult(), typeof(DllResult));
        }
        /// <summary>
        /// Waits up to 6000 polls of 100 ms, about 10 minutes, for the card read and returns null
        /// on timeout; waitCardTimeout is only passed on to the native call and does not shorten
        /// this wait.
        /// </summary>
        public async Task<ReadNationalCardResult> ReadNationalCard(int waitCardTimeout, int cardType, CancellationToken cancellationToken = default)
        { 
            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_readNationalCard(idtrx, waitCardTimeout, cardType); 
            if (!await CheckEvent(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_READNATIONALCARDCOMPLETED, true, 6000, cancellationToken))
            {
               return null;
            }
            return (ReadNationalCardResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getReadNationalCard(), typeof(ReadNationalCardResult));
        }

        /// <summary>
        /// Sends a payment under a fresh transaction id and waits without a limit for
        /// PAYMENTCOMPLETED before copying the PaymentResult.
        /// </summary>
        public async Task<PaymentResult> Payment(
            int amount,
            int onlineFlag,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            // Recorded before the native call, so even a payment that fails or is cancelled
            // becomes the one that later reversals refer to.
            lastPaymentIdtrx = idtrx;
            PaxCLibInterop.MobilePosAdapter_payment(terminalIdStr, amount, idtrx, onlineFlag, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PAYMENTCOMPLETED, true, cancellationToken);
            return (PaymentResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPaymentResult(), typeof(PaymentResult));
        }

        /// <summary>
        /// Follows the Payment sequence, including updating lastPaymentIdtrx, and shares its
        /// completion event and result getter.
        /// </summary>
        public async Task<PaymentResult> PaymentCashback(
            int paymentAmount,
            int  paymentCashbackAmount,
            string payTechFilter,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
            )
            
            
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            lastPaymentIdtrx = idtrx;

            PaxCLibInterop.MobilePosAdapter_cashback(terminalIdStr, paymentAmount, paymentCashbackAmount, idtrx, payTechFilter, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PAYMENTCOMPLETED, true, cancellationToken);
            return (PaymentResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPaymentResult(), typeof(PaymentResult));
        }
        
        /// <summary>
        /// Sends both a new id and the last payment's id, e.g. after Dll ("0") and Payment ("1")
        /// this reversal gets id "2" and names "1" as the original.
        /// </summary>
        public async Task<ReversalResult> ReversePayment(CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            // lastPaymentIdtrx is not changed here, so a second reversal names the same payment
            // again.
            PaxCLibInterop.MobilePosAdapter_reversePayment(terminalIdStr, lastPaymentIdtrx, idtrx);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_REVERSALCOMPLETED, true, cancellationToken);
            return (ReversalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getReversalResult(), typeof(ReversalResult));
        }
        
        /// <summary>
        /// Same as ReversePayment, with two extra data fields passed through to the native call.
        /// </summary>
        public async Task<ReversalResult> ReversePaymentExt(
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_reversePaymentExt(terminalIdStr, lastPaymentIdtrx, idtrx, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_REVERSALCOMPLETED, true, cancellationToken);
            return (ReversalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getReversalResult(), typeof(ReversalResult));
        }

        /// <summary>
        /// Same reversal sequence, additionally forwarding the retroactive reversal data.
        /// </summary>
        public async Task<ReversalResult> RetroactiveReversePayment(
            RetroactiveReversalData retroactiveReversalData,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();

            PaxCLibInterop.MobilePosAdapter_reverseReactivePayment(terminalIdStr, lastPaymentIdtrx, idtrx, retroactiveReversalData, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_REVERSALCOMPLETED, true, cancellationToken);
            return (ReversalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getReversalResult(), typeof(ReversalResult));
        }

        /// <summary>
        /// Consumes a transaction id but leaves lastPaymentIdtrx untouched, so a following reversal
        /// still refers to the last payment, not to this refund.
        /// </summary>
        public async Task<RefundResult> Refund(int amount, CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_refund(terminalIdStr, amount, idtrx);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_REFUNDCOMPLETED, true, cancellationToken);
            return (RefundResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getRefundResult(), typeof(RefundResult));
        }
        /// <summary>
        /// Consumes a new id and waits without a limit for the shared pre-authorization completion
        /// event.
        /// </summary>
        public async Task<PreAuthorizationResult> PreAuthorization(
            int preAuthorizationAmount,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )

        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PosSetTransactionId();
            
            PaxCLibInterop.MobilePosAdapter_preAuthorization(terminalIdStr, preAuthorizationAmount, idtrx, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PREAUTHORIZATIONDCOMPLETED, true, cancellationToken);
            return (PreAuthorizationResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPreAuthorizationResult(), typeof(PreAuthorizationResult));
        }
        
        /// <summary>
        /// Shares its completion event and PreAuthorizationResult getter with the other three
        /// pre-authorization methods, so the result read is whatever the adapter last stored there.
        /// </summary>
        public async Task<PreAuthorizationResult> IntegrativeAuthorization(
            int preAuthorizationAmount,
            string preAuthorizationCode,
            string lastFourPanDigits,
            string acquirerId,
            string serviceId,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )

        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);

            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_integrativeAuthorization(terminalIdStr, preAuthorizationAmount, idtrx, preAuthorizationCode, lastFourPanDigits, acquirerId, serviceId, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PREAUTHORIZATIONDCOMPLETED, true, cancellationToken);
            return (PreAuthorizationResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPreAuthorizationResult(), typeof(PreAuthorizationResult));
        }

        /// <summary>
        /// Same sequence as IntegrativeAuthorization, calling the adapter's close function instead.
        /// </summary>
        public async Task<PreAuthorizationResult> ClosePreAuthorization(
            int preAuthorizationAmount,
            string preAuthorizationCode,
            string lastFourPanDigits,
            string acquirerId,
            string serviceId,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )

        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);

            PosSetTransactionId();
            PaxCLibInterop.MobilePosAdapter_closePreAuthorization(terminalIdStr, preAuthorizationAmount, idtrx, preAuthorizationCode, lastFourPanDigits, acquirerId, serviceId, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PREAUTHORIZATIONDCOMPLETED, true, cancellationToken);
            return (PreAuthorizationResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPreAuthorizationResult(), typeof(PreAuthorizationResult));
        }

        /// <summary>
        /// Same sequence again, with operationType passed through between the id and the
        /// authorization code.
        /// </summary>
        public async Task<PreAuthorizationResult> MitPreAuthorization(
            int preAuthorizationAmount,
            int operationType,
            string preAuthorizationCode,
            string lastFourPanDigits,
            string acquirerId,
            string serviceId,
            string addDataField47,
            string addDataField48,
            CancellationToken cancellationToken = default
        )

        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);

            PosSetTransactionId();

            PaxCLibInterop.MobilePosAdapter_mitPreAuthorization(terminalIdStr, preAuthorizationAmount, idtrx, operationType, preAuthorizationCode, lastFourPanDigits, acquirerId, serviceId, addDataField47, addDataField48);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_PREAUTHORIZATIONDCOMPLETED, true, cancellationToken);
            return (PreAuthorizationResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getPreAuthorizationResult(), typeof(PreAuthorizationResult));
        }

        /// <summary>
        /// The totals methods consume no transaction id; all three wait for TOTALCOMPLETED and read
        /// the same TotalResult getter.
        /// </summary>
        public async Task<TotalResult> LocalTotals(CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PaxCLibInterop.MobilePosAdapter_localTotals(terminalIdStr);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_TOTALCOMPLETED, true, cancellationToken);
            return (TotalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getTotalResult(), typeof(TotalResult));
        }

        public async Task<TotalResult> DailyTotals(CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PaxCLibInterop.MobilePosAdapter_dailyTotals(terminalIdStr);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_TOTALCOMPLETED, true, cancellationToken);
            return (TotalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getTotalResult(), typeof(TotalResult));
        }

        public async Task<TotalResult> HostTotals(CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PaxCLibInterop.MobilePosAdapter_hostTotals(terminalIdStr);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_TOTALCOMPLETED, true, cancellationToken);
            return (TotalResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getTotalResult(), typeof(TotalResult));
        }

        /// <summary>
        /// Needs neither terminal id nor transaction id; the result is read through the ASCII
        /// result getter once CARDINTERACTIONCOMPLETED is seen.
        /// </summary>
        public async Task<CardInteractionResult> CardInteraction(string cardInteractionCommand, CancellationToken cancellationToken = default)
        {
            PaxCLibInterop.MobilePosAdapter_cardInteraction(cardInteractionCommand);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_CARDINTERACTIONCOMPLETED, true, cancellationToken);
            return (CardInteractionResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getCardInteractionResultAscii(), typeof(CardInteractionResult));
        }

        /// <summary>
        /// Structured-request variant with the same completion event and result getter as
        /// CardInteraction.
        /// </summary>
        public async Task<CardInteractionResult> CardInteractionRequest(CardInteractionRequest request, CancellationToken cancellationToken = default)
        {
            PaxCLibInterop.MobilePosAdapter_cardInteractionRequest(request);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_CARDINTERACTIONCOMPLETED, true, cancellationToken);
            return (CardInteractionResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getCardInteractionResultAscii(), typeof(CardInteractionResult));
        }
        /// <summary>
        /// Returns true once CLOSESESSIONCOMPLETED is seen, or throws on cancellation; no
        /// close-session result is read here.
        /// </summary>
        public async Task<bool> CloseSession(CancellationToken cancellationToken = default)
        {
            byte[] terminalId = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getTerminalId(terminalId);
            string terminalIdStr = Helper.BytesToString(terminalId);
            PaxCLibInterop.MobilePosAdapter_closeSession(terminalIdStr);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_CLOSESESSIONCOMPLETED, true, cancellationToken);
            return true;
        }

        /// <summary>
        /// Waits without a limit for DATAACQUISITIONCOMPLETED, then copies the
        /// DataAcquisitionResult.
        /// </summary>
        public async Task<DataAcquisitionResult> DataAcquisition(DataAcquisitionRequest dataAcquisitionRequest, CancellationToken cancellationToken = default)
        {
            PaxCLibInterop.MobilePosAdapter_dataAcquisition(dataAcquisitionRequest);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_DATAACQUISITIONCOMPLETED, true, cancellationToken);
            return (DataAcquisitionResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getDataAcquisitionResult(), typeof(DataAcquisitionResult));
        }

        /// <summary>
        /// Only completion is awaited; no result is read, and the second native argument is always
        /// the literal 2.
        /// </summary>
        public async Task SendFile(string filePath, string fileOwner, CancellationToken cancellationToken = default)
        { 
            PaxCLibInterop.MobilePosAdapter_sendFileRequestToPos(filePath, 2, fileOwner);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_SENDFILETOPOSCOMPLETED, true, cancellationToken);
        }

        /// <summary>
        /// Waits for the update event, then reads the native result as a plain integer.
        /// </summary>
        public async Task<MobilePosSoftwareUpdateResult> SoftwareUpdate(string filePath, CancellationToken cancellationToken = default)
        { 
            PaxCLibInterop.MobilePosAdapter_posSoftwareUpdate(filePath);
            await CheckEventNoTimeout(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_POSSOFTWAREUPDATECOMPLETED, true, cancellationToken);
            int result = PaxCLibInterop.MobilePosAdapter_getPosSoftwareUpdateResult();

            // E.g. 5 maps to POS_SOFTWARE_UPDATE_PARSE_FAIL, while 9 is not declared and is
            // returned as POS_SOFTWARE_UPDATE_RESULT_FAILED.
            if (Enum.IsDefined(typeof(MobilePosSoftwareUpdateResult), result))
            {
                return (MobilePosSoftwareUpdateResult)result;
            }

            return MobilePosSoftwareUpdateResult.POS_SOFTWARE_UPDATE_RESULT_FAILED;
        }

        /// <summary>
        /// Synchronous copy of whatever the adapter currently holds as the last transaction; no
        /// event is awaited.
        /// </summary>
        public TransactionResult GetLastTransaction()
        { 
            return (TransactionResult)System.Runtime.InteropServices.Marshal.PtrToStructure(PaxCLibInterop.MobilePosAdapter_getLastTransactionResult(), typeof(TransactionResult));
        }

        /// <summary>
        /// Returns without waiting; a method still awaiting a completion event keeps polling until
        /// that event appears or its own token is cancelled.
        /// </summary>
        public void CancelTransaction() { 
            PaxCLibInterop.MobilePosAdapter_cancelTransaction();
        }

        public void SetUserId(string newUserId) {
            PaxCLibInterop.MobilePosAdapter_setUserID(newUserId);
        }

        /// <summary>
        /// Both version getters use the same 100-byte buffer and conversion as GetPosId.
        /// </summary>
        public string GePosSoftwareVersion()
        { 
            byte[] posSoftwareVersion = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getPosSoftwareVersion(posSoftwareVersion);
            return Helper.BytesToString(posSoftwareVersion);
        }

        public string GeSoftwareVersion()
        { 
            byte[] version = new byte[100];
            PaxCLibInterop.MobilePosAdapter_getSoftwareVersion(version);
            return Helper.BytesToString(version);
        }

        public void ShowPosMenu() {
            PaxCLibInterop.MobilePosAdapter_showPosMenu();
        }

        /// <summary>
        /// Returns the enum member name such as "MOBILE_POS_ADAPTER_EVENT_STARTED", not its
        /// Description; an undeclared value comes back as digits, e.g. "42".
        /// </summary>
        public string GetPosEvent() {
            return ((MobilePosAdapterEvent)PaxCLibInterop.MobilePosAdapter_getEvent()).ToString();
        }

        /// <summary>
        /// Same naming rule as GetPosEvent, so 6 gives "EmvApplicationSelection" and an undeclared
        /// value gives its digits.
        /// </summary>
        public string GetPosStatus()
        {
            return ((MobilePosStatus)PaxCLibInterop.MobilePosAdapter_getPosStatus()).ToString();
        
        }

    
        /// <summary>
        /// Standard dispose pattern; finalization is suppressed after the virtual overload runs.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty body, so disposing calls neither Shutdown nor any other native function.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { 
        }
    }
}

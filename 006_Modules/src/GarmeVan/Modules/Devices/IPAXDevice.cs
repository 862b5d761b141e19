/*
 * Remote procedure call contract for a card payment terminal. Read-only properties expose the
 * terminal's state, identifiers, versions and last transaction. The asynchronous methods run
 * startup, connection, payments, reversals, refunds, pre-authorizations, totals, card interactions
 * and data acquisition. Every asynchronous method ends with an optional CancellationToken that
 * defaults to none, so a caller that passes nothing cannot cancel that call through the token.
 * SetUserId, Shutdown, Reboot, CancelTransaction and ShowPosMenu are synchronous and return
 * nothing.
 */
using Connection.Layer.Csharp.Lib.src;
using Connection.Layer.Csharp.Lib.src.Model;
using JsonRPC;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Devices
{
    [RPC("PAX")]
    public interface IPAXDevice
    {        
        [RPC] bool IsStartedUp { get; }

        [RPC] int CurrentPos { get; }

        [RPC] Connection.Layer.Csharp.Lib.src.Model.PosInfo PosInfo { get; }

        [RPC] string PosId { get; }

        [RPC] string PosTerminalId { get; }

        [RPC] Connection.Layer.Csharp.Lib.src.Model.TransactionResult LastTransaction { get; }

        [RPC] string PosSoftwareVersion { get; }

        [RPC] string SoftwareVersion { get; }

        [RPC] Connection.Layer.Csharp.Lib.src.MobilePosAdapterEvent PosEvent { get; }

        [RPC] MobilePosStatus PosStatus { get; }
        
        /// <summary>
        /// Synchronous and void, so the contract returns no result showing whether the new user ID
        /// was taken.
        /// </summary>
        [RPC] void SetUserId(string newUserId);

        [RPC] Task<bool> StartupAsync(CancellationToken cancellationToken = default);

        [RPC] Task<bool> ConnectAsync(ConnectRequest connectRequest, CancellationToken cancellationToken = default);

        [RPC] Task<bool> DisconnectAsync(CancellationToken cancellationToken = default);

        [RPC] void Shutdown();

        [RPC] void Reboot();

        /// <summary>
        /// DllWithTidAsync takes the same bankHost and tidFlags plus an explicit terminalId; this
        /// form has no terminal ID argument.
        /// </summary>
        [RPC] Task<DllResult> DllAsync(BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default);

        [RPC] Task<DllResult> DllWithTidAsync(string terminalId, BankHost bankHost, string tidFlags, CancellationToken cancellationToken = default);

        [RPC] Task<ReadNationalCardResult> ReadNationalCardAsync(int waitCardTimeout, int cardType, CancellationToken cancellationToken = default);

        /// <summary>
        /// addDataField47 and addDataField48 default to the empty string, so PaymentAsync(1000, 0)
        /// passes both as empty. The same defaults recur on the cashback, reversal and
        /// pre-authorization methods.
        /// </summary>
        [RPC] Task<PaymentResult> PaymentAsync(int amount, int onlineFlag, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        [RPC] Task<PaymentResult> PaymentCashbackAsync(int paymentAmount, int paymentCashbackAmount, string payTechFilter, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes no additional data fields; ReversePaymentExtAsync is the form that accepts
        /// addDataField47 and addDataField48.
        /// </summary>
        [RPC] Task<ReversalResult> ReversePaymentAsync(CancellationToken cancellationToken = default);

        [RPC] Task<ReversalResult> ReversePaymentExtAsync(string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        [RPC] Task<ReversalResult> RetroactiveReversePaymentAsync(Connection.Layer.Csharp.Lib.src.Model.RetroactiveReversalData retroactiveReversalData, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        [RPC] Task<RefundResult> RefundAsync(int amount, CancellationToken cancellationToken = default);

        [RPC] Task<PreAuthorizationResult> PreAuthorizationAsync(int preAuthorizationAmount, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// Shares its exact parameter list with IntegrativeAuthorizationAsync, so the compiler
        /// cannot catch a call made to the wrong one of the two.
        /// </summary>
        [RPC] Task<PreAuthorizationResult> ClosePreAuthorizationAsync(int preAuthorizationAmount, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        [RPC] Task<PreAuthorizationResult> IntegrativeAuthorizationAsync(int preAuthorizationAmount, string preAuthorizationCode, string lastFourPanDigits, string acquirerId, string serviceId, string addDataField47 = "", string addDataField48 = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// LocalTotalsAsync, DailyTotalsAsync and HostTotalsAsync have identical signatures, so
        /// only the method name selects which totals come back.
        /// </summary>
        [RPC] Task<TotalResult> LocalTotalsAsync(CancellationToken cancellationToken = default);

        [RPC] Task<TotalResult> DailyTotalsAsync(CancellationToken cancellationToken = default);

        [RPC] Task<TotalResult> HostTotalsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Raw string command form; CardInteractionRequestAsync takes a structured
        /// CardInteractionRequest instead.
        /// </summary>
        [RPC] Task<CardInteractionResult> CardInteractionAsync(string cardInteractionCommand, CancellationToken cancellationToken = default);
        
        [RPC] Task<CardInteractionResult> CardInteractionRequestAsync(CardInteractionRequest request, CancellationToken cancellationToken = default);

        [RPC] Task<bool> CloseSessionAsync(CancellationToken cancellationToken = default);

        [RPC] Task<DataAcquisitionResult> DataAcquisitionAsync(DataAcquisitionRequest dataAcquisitionRequest, CancellationToken cancellationToken = default);

        [RPC] void CancelTransaction();

        [RPC] void ShowPosMenu();
    }
}

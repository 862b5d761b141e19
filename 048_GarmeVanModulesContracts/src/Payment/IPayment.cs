using JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Payment
{
    public delegate void TransactionCreatedEventHandler(ITransaction transaction);

    public delegate void TransactionCancelledEventHandler(ITransaction transaction);

    public delegate void TransactionCompletedEventHandler(ITransaction transaction);

    public enum TransactionStatus
    {
        Pending,
        Completed,
        Cancelled,
    }

    public enum TransactionEffectOnWallet
    {
        Secure,
    }

    /// <summary>The wallet: currencies and the transactions made in them.</summary>
    [RPC("garmeVan.payment")]
    public interface IPayment
    {
        [RPC(CacheType = CacheType.Never)]
        ICurrency[] Currencies { get; }

        [RPC(CacheType = CacheType.Never)]
        ICurrency DefaultCurrency { get; }

        [RPC(CacheType = CacheType.Never)]
        ITransaction[] Transactions { get; }

        [RPC(CacheType = CacheType.Never)]
        ITransaction[] PendingTransactions { get; }

        [RPC]
        event TransactionCreatedEventHandler TransactionCreated;

        [RPC]
        event TransactionCancelledEventHandler TransactionCancelled;

        [RPC]
        event TransactionCompletedEventHandler TransactionCompleted;

        [RPC]
        void CancelPendingTransactions();

        [RPC]
        ITransaction CreateTransaction(ICurrency currency, decimal value, string name, JToken data, TransactionEffectOnWallet effectOnWallet = TransactionEffectOnWallet.Secure);

        [RPC]
        ICurrency RegisterCurrency(string name, string symbol, decimal conversionRatioToDefault, bool isDefault);

        [RPC]
        void RemoveCurrency(ICurrency currency);

        [RPC]
        decimal ConvertValue(ICurrency from, decimal value, ICurrency to);
    }

    [RPC("garmeVan.payment.currency")]
    public interface ICurrency : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string Symbol { get; }

        [RPC(CacheType = CacheType.Immutable)]
        bool IsDefault { get; }

        [RPC(CacheType = CacheType.Immutable)]
        decimal ConversionRatioToDefaultCurrency { get; }
    }

    [RPC("garmeVan.payment.transaction")]
    public interface ITransaction : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        TransactionEffectOnWallet EffectOnWallet { get; }

        [RPC(CacheType = CacheType.Immutable)]
        ICurrency Currency { get; }

        [RPC(CacheType = CacheType.Immutable)]
        decimal Value { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        [RPC(CacheType = CacheType.Immutable)]
        JToken Data { get; }

        [RPC(CacheType = CacheType.Never)]
        TransactionStatus Status { get; }

        [RPC(CacheType = CacheType.Never)]
        JToken CompletionData { get; }

        [RPC]
        event TransactionCancelledEventHandler Cancelled;

        [RPC]
        event TransactionCompletedEventHandler Completed;

        [RPC]
        void Cancel();

        [RPC]
        void Complete(JToken data);

        [RPC]
        bool ClaimUsage();
    }
}

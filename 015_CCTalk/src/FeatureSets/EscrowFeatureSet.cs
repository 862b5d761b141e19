/*
 * Holds at most one escrowed item, as a value plus optional money details, and lets callers
 * accept, reject or extend it. Device feature sets place items with SetEscrowedMoney. Accept and
 * Reject raise their event with the held item, then clear it, which raises Cleared. A value of
 * zero with null money counts as empty, and on empty every public action does nothing.
 */
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class EscrowFeatureSet : FeatureSetBase
    {
        public EscrowFeatureSet(Device device) : base(device)
        {
        }

        public decimal EscrowedValue { get; private set; }
        public MoneyInfo EscrowedMoney { get; private set; }

        public event EscrowMoneyEventHandler Escrowed;
        public event EscrowMoneyEventHandler Cleared;
        public event EscrowMoneyEventHandler Rejected;
        public event EscrowMoneyEventHandler Accepted;
        public event EscrowEventHandler ExtendTimeout;

        /// <summary>
        /// Rejects an amount that has previously been escrowed
        /// </summary>
        public void Reject()
        {
            if (EscrowedValue == 0 && EscrowedMoney == null) return;

            Rejected?.Invoke(this, EscrowedMoney, EscrowedValue);

            ClearEscrowedMoney();
        }

        /// <summary>
        /// Accepts an amount that has previously been escrowed
        /// </summary>
        public void Accept()
        {
            if (EscrowedValue == 0 && EscrowedMoney == null) return;

            Accepted?.Invoke(this, EscrowedMoney, EscrowedValue);

            ClearEscrowedMoney();
        }

        public void ExtendEscrowTimeout()
        {
            if (EscrowedValue == 0 && EscrowedMoney == null) return;

            ExtendTimeout?.Invoke(this);
        }

        internal void SetEscrowedMoney(MoneyInfo moneyInfo, decimal value)
        {
            // Replacing a held item raises Cleared for the old item before Escrowed for the new
            // one.
            ClearEscrowedMoney();

            EscrowedValue = value;
            EscrowedMoney = moneyInfo;
            Escrowed?.Invoke(this, EscrowedMoney, EscrowedValue);
        }

        internal void ClearEscrowedMoney()
        {
            if (EscrowedValue == 0 && EscrowedMoney == null) return;

            var escrowedMoney = EscrowedMoney;
            var escrowedValue = EscrowedValue;

            EscrowedMoney = null;
            EscrowedValue = 0;

            Cleared?.Invoke(this, escrowedMoney, escrowedValue);
        }
    }
}

/*
 * Passes accepted and rejected money on to subscribers. Device feature sets call the internal Fire
 * methods and pass null money when only a value is known.
 */
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class MoneyFeatureSet : FeatureSetBase
    {
        private readonly object syncRoot = new object();

        public MoneyFeatureSet(Device device) : base(device)
        {
        }

        public event MoneyEventHandler Accepted;
        public event MoneyEventHandler Rejected;

        internal void FireMoneyAccepted(MoneyInfo moneyInfo, decimal value)
        {
            Accepted?.Invoke(this, moneyInfo, value);
        }

        internal void FireMoneyRejected(MoneyInfo moneyInfo, decimal value)
        {
            Rejected?.Invoke(this, moneyInfo, value);
        }
    }
}

/*
 * Callback signature passing an escrow feature set, money details and a decimal value.
 */
namespace CCTalk.FeatureSets {
	public delegate void EscrowMoneyEventHandler(EscrowFeatureSet featureSet, MoneyInfo moneyInfo, decimal value);
}

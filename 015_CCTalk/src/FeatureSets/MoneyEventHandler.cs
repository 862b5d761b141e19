/*
 * Callback signature passing a money feature set, money details and a decimal value.
 */
namespace CCTalk.FeatureSets {
	public delegate void MoneyEventHandler (MoneyFeatureSet featureSet, MoneyInfo moneyInfo, decimal value);
}

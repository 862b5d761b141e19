namespace CCTalk.FeatureSets {
	public delegate void MoneyEventHandler (MoneyFeatureSet featurSet, MoneyInfo moneyInfo, decimal value);
}

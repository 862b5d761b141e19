using CCTalk;
using CCTalk.Devices;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    // The feature set events as the plug-in publishes them: the device that raised them comes first.
    public delegate void MoneyEventHandler(CCTalkDevice device, MoneyInfo moneyInfo, decimal value);

    public delegate void MasterInhibitStatusChangedEventHandler(CCTalkDevice device, bool masterInhibitStatus);

    public delegate void HopperDispenseTimeoutEventHandler(CCTalkDevice device);

    public delegate void HopperStatusUpdateEventHandler(CCTalkDevice device, byte eventId, byte remainingCoins, byte paidCoins, byte unpaidCoins);

    public delegate void CoinAcceptorMoneyErrorEventHandler(CCTalkDevice device, CoinAcceptorErrorCode errorCode);

    public delegate void BillValidatorEventHandler(CCTalkDevice device, BillValidatorEventCode eventCode, BillValidatorEventType eventType);
}

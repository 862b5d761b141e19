namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public enum FeatureSet
    {
        Money,
        Inhibit,
        MasterInhibit,
        Escrow,
        Pin,
        EmergencyStop,
        Hopper,
        CoinAcceptor,
        BillValidator,
        SmartHopper
    }
}

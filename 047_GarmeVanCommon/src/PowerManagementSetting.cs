namespace GarmeVan.Common
{
    /// <summary>Windows power settings PowerManagement writes, each with its power-setting subgroup and setting GUID.</summary>
    public enum PowerManagementSetting
    {
        [PowerManagementSettingGuid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20", "9D7815A6-7EE4-497E-8888-515A05F02364")]
        Timeout_AcHibernate,

        [PowerManagementSettingGuid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20", "29F6C1DB-86DA-48C5-9FDB-F2B67B1F44DA")]
        Timeout_AcSleep,

        [PowerManagementSettingGuid("7516B95F-F776-4464-8C53-06167F40CC99", "3C0BC021-C8A8-4E07-A973-6B14CBCB2B7E")]
        Timeout_BatteryDisplay,

        [PowerManagementSettingGuid("4F971E89-EEBD-4455-A8DE-9E59040E7347", "7648EFA3-DD9C-4E3E-B566-50F929386280")]
        EventAction_ButtonPower,

        [PowerManagementSettingGuid("4F971E89-EEBD-4455-A8DE-9E59040E7347", "96996BC0-AD50-47EC-923B-6F41874DD9EB")]
        EventAction_ButtonSleep,

        [PowerManagementSettingGuid("4F971E89-EEBD-4455-A8DE-9E59040E7347", "5CA83367-6E45-459F-A27B-476B1D01C936")]
        EventAction_LidClose
    }

    public class PowerManagementSettingValue
    {
        public uint Value { get; set; }

        /// <summary>The machine's value before Apply; null until applied, and again after Revoke.</summary>
        public uint? OldValue { get; set; }
    }
}

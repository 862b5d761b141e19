namespace GarmeVan.SystemPatcher
{
    /// <summary>The log facility of the patcher's lines in the service log.</summary>
    internal static class GarmeVanServiceLogger
    {
        public const string LOGTYPEPREFIX_SystemPatcher = GarmeVan.Common.Contracts.Logger.LogFacilities.SystemPatcher;
    }
}

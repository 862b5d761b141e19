using GarmeVan.SystemPatcher;
using GarmeVan.SystemPatcher.Commands;

internal sealed class UnregisterOemHandler : ServiceCommandBase<UnregisterOEMOptions>
{
    public override CommandReturnCode Execute(UnregisterOEMOptions opts)
    {
        LogInfo(Resources.UnregisterOEM_Collecting);
        OemRegistration.RegisterOEMAssociations();
        LogInfo(Resources.UnregisterOEM_Completed);
        return CommandReturnCode.Ok;
    }
}

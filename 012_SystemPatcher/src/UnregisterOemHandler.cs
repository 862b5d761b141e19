/*
 * Removes the OEM associations through the application entry service, logging before and after.
 * The command always reports Ok, and it does not catch exceptions from the service call here.
 */
using GarmeVan.SystemPatcher;
using GarmeVan.SystemPatcher.Commands;
using Resources = GarmeVan.SystemPatcher.Resources.Resources;

internal sealed class UnregisterOemHandler : ServiceCommandBase<UnregisterOEMOptions>
{
    public UnregisterOemHandler(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(UnregisterOEMOptions opts)
    {
        LogInfo(Resources.UnregisterOEM_Collecting);
        ApplicationEntryService.UnregisterOEMAssociations();
        LogInfo(Resources.UnregisterOEM_Completed);
        return CommandReturnCode.Ok;
    }
}

/*
 * Registers OEM associations through ApplicationEntryService, logging before and after. It returns
 * Ok whenever it completes; an exception from the registration propagates instead of becoming a
 * return code.
 */
using GarmeVan.SystemPatcher.Commands;
using StrRes = GarmeVan.SystemPatcher.Resources.Resources;

class RegisterOemCommand : ServiceCommandBase<RegisterOEMOptions>
{
    public RegisterOemCommand(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute( RegisterOEMOptions opts )
    {
        LogInfo( StrRes.CommandRegisterOem );

        ApplicationEntryService.RegisterOEMAssociations();

        LogInfo( StrRes.ProductRegistrationDone );

        return CommandReturnCode.Ok;
    }
}

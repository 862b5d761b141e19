/*
 * Removes the service's permanent settings through the system service proxy and returns Ok; any
 * exception from that call propagates to the caller.
 */
using JsonRPC;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher.Commands;

internal sealed class RemoveServiceSettingsCommand : ServiceCommandBase<RemoveServiceSettingsOptions>
{
    public RemoveServiceSettingsCommand(MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(RemoveServiceSettingsOptions opts)
    {
        LogInfo("Removing GarmeVan Service settings (user info, service ACL...)");
        SystemService.RemovePermanentSettings();
        return CommandReturnCode.Ok;
    }
}

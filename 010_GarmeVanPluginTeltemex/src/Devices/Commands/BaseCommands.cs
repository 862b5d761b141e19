using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
#if DEBUG
    public
#else
    internal
#endif
    static class BaseCommands
    {
        public static readonly Command<string> GetProductCode = new Command<string>()
            .WithName("GetProductCode")
            .WithHeader("D{Address}B")
            .WithParameter("TYPE")
            .WithResponse(new Command<string>()
                .WithHeader("D{Address}B")
                .WithParameter("TYPE={out:*:S}"));

        public static readonly Command<string> GetSerialCode = new Command<string>()
            .WithName("GetSerialCode")
            .WithHeader("D{Address}B")
            .WithParameter("SERIAL")
            .WithResponse(new Command<string>()
                .WithHeader("D{Address}B")
                .WithParameter("SERIAL={out:*:S}"));
    }

}

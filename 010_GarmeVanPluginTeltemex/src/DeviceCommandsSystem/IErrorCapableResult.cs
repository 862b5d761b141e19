namespace GarmeVan.Plugin.Teltemex.DeviceCommandsSystem
{
    public interface IErrorCapableResult
    {
        void ThrowErrorWhenInErrorState();
    }
}

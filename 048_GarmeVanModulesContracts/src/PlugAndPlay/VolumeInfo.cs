namespace GarmeVan.Modules.Contracts.PlugAndPlay
{
    public class VolumeInfo
    {
        public string DriveLetter;
    }
}

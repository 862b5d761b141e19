namespace GarmeVan.Common
{
    public interface IDeviceIdentificator
    {
        string VendorId { get; set; }

        string ProductId { get; set; }

        byte? ComPort { get; set; }
    }
}

/*
 * Holds one numeric handle used as settings for raw printing.
 */
namespace GarmeVan.Modules.Contracts.Printers
{
    public class RawPrintSettings
    {
        public long Handle;
    }
}

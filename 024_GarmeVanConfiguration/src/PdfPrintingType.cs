/*
 * PDF printing types in declaration order, from Executable 0 to Internal 4.
 */
namespace GarmeVan.Configuration
{
    public enum PdfPrintingType
    {
        Executable,
        Raw,
        GarmeVan,
        Dedicated,
        Internal
    }
}

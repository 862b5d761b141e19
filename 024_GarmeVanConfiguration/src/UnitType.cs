/*
 * Measurement units in alphabetical order; Centimeter is 0 and Millimeter is 4.
 */
namespace GarmeVan.Configuration
{
    public enum UnitType
    {
        Centimeter,
        HundredthsOfInch,
        Inch,
        Microns,
        Millimeter
    }
}

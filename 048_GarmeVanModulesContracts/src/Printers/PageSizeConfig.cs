/*
 * Describes a page size in a unit, which is hundredths of an inch by default.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Printers
{
    public class PageSizeConfig
    {
        public UnitType Unit = UnitType.HundredthsOfInch;
        public double Width;
        public double Height;

        /// <summary>
        /// Returns a new config with both dimensions converted from Unit to target. This instance
        /// is left unchanged.
        /// </summary>
        public PageSizeConfig Convert(UnitType target)
        {
            return new PageSizeConfig
            {
                Width = UnitTypeConverter.Convert(Width, Unit, target),
                Height = UnitTypeConverter.Convert(Height, Unit, target),
                Unit = target
            };
        }
    }
}

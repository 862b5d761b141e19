/*
 * Converts lengths between metric and inch-based units through a single shared converter. The
 * converter is built once from two unit groups: the metric group uses centimetres as its base and
 * the inch group uses inches. Each group lists how many of its base unit one of its units is
 * worth, and a cross factor links that base to the other group's base.
 */
using GarmeVan.Common;

namespace GarmeVan.Configuration
{
    public static class UnitTypeConverter
    {
        /// <summary>
        /// Built once by the static constructor and shared by every Convert call.
        /// </summary>
        private static readonly GarmeVan.Common.UnitConverter<UnitType> Converter;

        static UnitTypeConverter()
        {
            Converter = new GarmeVan.Common.UnitConverter<UnitType>(
                new[]
                {
                    new UnitConverter<UnitType>.UnitTypeDescriptor
                    {
                        // factors from cm to other units
                        ToOtherUnitTypeFactor = 0.3937007874015748d,
                        Factors = new[]
                        {
                            new UnitConverter<UnitType>.Factor { Type = UnitType.Microns, ToBaseFactor = 0.0001 },
                            new UnitConverter<UnitType>.Factor { Type = UnitType.Millimeter, ToBaseFactor = 0.10 },
                            new UnitConverter<UnitType>.Factor { Type = UnitType.Centimeter, ToBaseFactor = 1 },
                        },
                    },
                    new UnitConverter<UnitType>.UnitTypeDescriptor
                    {
                        // factors from inch to other units
                        ToOtherUnitTypeFactor = 2.54,
                        Factors = new[]
                        {
                            new UnitConverter<UnitType>.Factor { Type = UnitType.HundredthsOfInch, ToBaseFactor = 0.01 },
                            new UnitConverter<UnitType>.Factor { Type = UnitType.Inch, ToBaseFactor = 1 },
                        },
                    },
                }
            );
        }

        /// <summary>
        /// Passes the value and both unit types straight to the shared converter.
        /// </summary>
        public static double Convert(double value, UnitType from, UnitType to)
        {
            return Converter.Convert(value, from, to);
        }
    }
}

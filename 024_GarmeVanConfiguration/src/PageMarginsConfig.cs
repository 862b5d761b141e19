/*
 * Page margins in one unit; Convert copies them into another unit through UnitTypeConverter, and
 * the implicit conversion builds System.Drawing.Printing.Margins from a hundredths-of-an-inch
 * copy.
 */
using System;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class PageMarginsConfig
    {
        public double Bottom
        {
            get;
            set;
        }
        public double Left
        {
            get;
            set;
        }
        public double Right
        {
            get;
            set;
        }
        public double Top
        {
            get;
            set;
        }
        public UnitType Unit
        {
            get;
            set;
        }
        public PageMarginsConfig Convert(UnitType target)
        {
            // Returns a new instance; this one keeps its values and unit.
            var result = new PageMarginsConfig();

            result.Top = UnitTypeConverter.Convert(Top, Unit, target);
            result.Bottom = UnitTypeConverter.Convert(Bottom, Unit, target);
            result.Left = UnitTypeConverter.Convert(Left, Unit, target);
            result.Right = UnitTypeConverter.Convert(Right, Unit, target);
            result.Unit = target;

            return result;
        }
        public static implicit operator System.Drawing.Printing.Margins( PageMarginsConfig value)
        {
            // A null value throws on this call.
            var converted = value.Convert(UnitType.HundredthsOfInch);
            // The casts truncate toward zero, so 49.9 becomes 49; the arguments follow the Margins
            // order of left, right, top, bottom.
            return new System.Drawing.Printing.Margins((int) converted.Left, (int) converted.Right, (int) converted.Top, (int) converted.Bottom);
        }
    }
}

/*
 * Converts numeric values between unit types grouped into descriptors. A conversion scales the
 * value into its group's base unit, applies a cross-group factor if the two units are in different
 * groups, then scales out of the target's base.
 */
using System;
using System.Linq;

namespace GarmeVan.Common
{
    public class UnitConverter<TType>
    {
        public class UnitTypeDescriptor
        {
            public double ToOtherUnitTypeFactor;
            public Factor[] Factors;
        }

        public class Factor
        {
            public TType Type;
            public double ToBaseFactor;
        }

        private readonly UnitTypeDescriptor[] m_unitTypes;

        public UnitConverter(UnitTypeDescriptor[] unitTypes)
        {
            this.m_unitTypes = unitTypes;
        }

        public float Convert(float value, TType from, TType to)
        {
            return (float) Convert((double) value, from, to);
        }

        public double Convert(double value, TType from, TType to)
        {
            // Same unit returns the input untouched; otherwise an unknown unit makes First throw
            // InvalidOperationException.
            if (from.Equals(to)) return value;

            value = ToBase(value, from);
            // Example: value 2 with from ToBaseFactor 1000 gives 2000; groups differ and the
            // factor is 0.5, so 1000; target ToBaseFactor 10 gives 100.
            value = FromToTypeFactor(value, from, to);
            value = FromBase(value, to);
            return value;
        }

        private double FromToTypeFactor(double value, TType fromType, TType toType)
        {
            var fromUnit = GetUnitDescriptor(fromType);
            var toUnit = GetUnitDescriptor(toType);
            if (fromUnit == toUnit) return value;
            // Only the source group's factor is used, whatever the target group is.
            return fromUnit.ToOtherUnitTypeFactor*value;
        }

        private double ToBase(double value, TType type)
        {
            return FindFactor(type).ToBaseFactor*value;
        }

        private double FromBase(double value, TType type)
        {
            return (1.0/FindFactor(type).ToBaseFactor)*value;
        }

        private Factor FindFactor(TType type)
        {
            var unit = GetUnitDescriptor(type);
            return unit.Factors.First(f => f.Type.Equals(type));
        }

        private UnitTypeDescriptor GetUnitDescriptor(TType type)
        {
            return m_unitTypes.First(u => u.Factors.Any(f => f.Type.Equals(type)));
        }
    }
}

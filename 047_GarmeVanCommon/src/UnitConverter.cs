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
            if (from.Equals(to)) return value;

            value = ToBase(value, from);
            value = FromToTypeFactor(value, from, to);
            value = FromBase(value, to);
            return value;
        }

        private double FromToTypeFactor(double a, TType a_t, TType b_t)
        {
            var a_u = GetUnitDescriptor(a_t);
            var b_u = GetUnitDescriptor(b_t);
            if (a_u == b_u) return a;
            return a_u.ToOtherUnitTypeFactor*a;
        }

        private double ToBase(double a, TType t)
        {
            return FindFactor(t).ToBaseFactor*a;
        }

        private double FromBase(double a, TType t)
        {
            return (1.0/FindFactor(t).ToBaseFactor)*a;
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

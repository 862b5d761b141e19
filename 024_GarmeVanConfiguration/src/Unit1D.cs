/*
 * Models a one-dimensional length as a value plus a unit mode, with value equality so that two
 * instances with the same number and mode compare equal. ToPixels turns a non-pixel value into
 * pixels by scaling it against a caller-supplied available space.
 */
using System;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    public class Unit1D : IEquatable<Unit1D>
    {
        /// <summary>
        /// A new instance starts in pixel mode with Value 0, the same state that Empty holds.
        /// </summary>
        public Unit1D()
        {
            UnitMode = UnitMode.Pixel;
        }

        public Unit1D(double value, UnitMode unitMode)
        {
            this.Value = value;
            UnitMode = unitMode;
        }

        /// <summary>
        /// Builds a new instance on each access, so a caller that changes it does not affect other
        /// users of Empty.
        /// </summary>
        public static Unit1D Empty => new Unit1D(0, UnitMode.Pixel);

        public bool Equals(Unit1D other)
        {
            // Compares the doubles exactly, so 0.1 + 0.2 and 0.3 count as different values.
            if (Value == other.Value && UnitMode == other.UnitMode)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            Unit1D rhs;
            if ((object)(rhs = obj as Unit1D) != null)
            {
                return Equals(rhs);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal instances give equal hash
            // codes.
            return (Value, UnitMode).GetHashCode();
        }

        public static bool operator ==(Unit1D lhs, Unit1D rhs)
        {
            // The reference check comes first, so two nulls compare equal before either side is
            // tested for null.
            if ((object)lhs == (object)rhs)
            {
                return true;
            }
            if ((object)lhs == null)
            {
                return false;
            }
            if ((object)rhs == null)
            {
                return false;
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Unit1D lhs, Unit1D rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Any mode other than Pixel is treated as a fraction of the available space. For example,
        /// a value of 0.5 with 800 available gives 400 pixels. In Pixel mode the same instance is
        /// returned.
        /// </summary>
        public Unit1D ToPixels(double availableSpace)
        {
            if (UnitMode == UnitMode.Pixel)
            {
                return this;
            }
            return new Unit1D(Value * availableSpace, UnitMode.Pixel);
        }

        public UnitMode UnitMode { get; set; }

        public double Value { get; set; }
    }
}

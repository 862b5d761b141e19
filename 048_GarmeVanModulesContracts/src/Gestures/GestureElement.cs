/*
 * One gesture step: a type, a point and a radius given in a separate unit mode.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Gestures
{
	public class GestureElement
	{
		public float Radius;

		public Unit2D Point;

		public GestureElementType Type;

		public UnitMode UnitModeForRadius;

		public override string ToString()
		{
			// The radius and unit mode are joined with no separator, so a radius of 2.5 is
			// followed directly by the unit mode's name.
			return $"{Type}:{Point}:{Radius}{UnitModeForRadius}";
		}
	}
}

/*
 * A key combination of up to four scan codes; two combinations are equal when all their slots
 * match in order.
 */
using System;
using System.Linq;

namespace GarmeVan.Common.Contracts.Service
{
	public class KeyCombo : IEquatable<KeyCombo>
	{
		public ScanCode[] Keys = new ScanCode[4];

		public KeyCombo() { }

		public bool IsEmpty => Keys[0] == ScanCode.None;

		public bool Equals(KeyCombo other)
		{
			if (other == null)
				return false;

			return Keys.SequenceEqual(other.Keys);
		}

		/// <summary>
		/// Joins the keys with "+" and stops at the first zero code, so unused trailing slots are
		/// left out.
		/// </summary>
		public override string ToString()
			=> string.Join("+", Keys.TakeWhile(x => (short)x != 0).ToArray());
	}
}

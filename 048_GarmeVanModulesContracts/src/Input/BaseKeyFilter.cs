/*
 * Matches a key press by virtual key plus exact Alt, Ctrl and Shift states, with equality and
 * hashing over the same four values.
 */
using System;
using GarmeVan.Common;

namespace GarmeVan.Modules.Contracts.Input
{
	public class BaseKeyFilter : IEquatable<BaseKeyFilter>
	{
		public bool Alt;

		public bool Ctrl;

		public bool Shift;

		public VirtualKey VirtualKey;

		public bool Equals(BaseKeyFilter other)
		{
			BaseKeyFilter baseKeyFilter = this;
			return other != null && other.VirtualKey == baseKeyFilter.VirtualKey && other.Alt == Alt && other.Shift == Shift && other.Ctrl == Ctrl;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BaseKeyFilter);
		}

		public override int GetHashCode()
		{
			// Folds four values from seed 91 with multiplier 7, so filters that are equal under
			// Equals give equal hashes.
			return (((91 + VirtualKey.GetHashCode()) * 7 + Alt.GetHashCode()) * 7 + Shift.GetHashCode()) * 7 + Ctrl.GetHashCode();
		}

		/// <summary>
		/// Modifiers must match exactly, so a Ctrl-only filter does not match Ctrl+Shift with the
		/// same key.
		/// </summary>
		public virtual bool IsMatching(KeyInput key)
		{
			KeyInput keyInput = key;
			if (keyInput.VirtualKey == VirtualKey && keyInput.Alt == Alt && key.Shift == Shift)
			{
				return key.Ctrl == Ctrl;
			}
			return false;
		}

		public override string ToString()
		{
			// Modifiers are always written in the order CTRL, SHIFT, ALT; Ctrl plus Alt gives
			// "CTRL+ALT+" followed by the key.
			string modifiers = string.Empty;
			if (Ctrl)
			{
				modifiers += "CTRL+";
			}
			if (Shift)
			{
				modifiers += "SHIFT+";
			}
			if (Alt)
			{
				modifiers += "ALT+";
			}
			return modifiers + VirtualKey;
		}
	}
}

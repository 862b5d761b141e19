/*
 * Adds a Block flag to the inherited key filter, with the flag included in equality and hashing.
 */
using System;

namespace GarmeVan.Modules.Contracts.Input
{
	public class BlockKeyFilter : KeyFilter, IEquatable<BlockKeyFilter>
	{
		public bool Block;

		public bool Equals(BlockKeyFilter other)
		{
			return other != null && other.Block == Block && base.Equals(other);
		}

		public override bool Equals(object obj)
		{
			// A plain KeyFilter casts to null here, so it never equals a BlockKeyFilter through
			// object equality.
			return Equals(obj as BlockKeyFilter);
		}

		public override int GetHashCode()
		{
			// Mixes the Block hash into the base hash, so filters that differ only in Block
			// usually hash differently.
			return (91 + Block.GetHashCode()) * 7 + base.GetHashCode();
		}
	}
}

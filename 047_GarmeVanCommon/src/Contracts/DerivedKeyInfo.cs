/*
 * Holds the inputs and output of a key derivation (algorithm, salt, iterations, digest, derived
 * key) and compares instances by the values of all five fields rather than by reference.
 */
using System;
using System.Linq;

namespace GarmeVan.Common.Contracts
{
    public class DerivedKeyInfo
    {
        public string Algorithm;
        public byte[] Salt;
        public byte[] Key;
        public int Iterations;
        public string Digest;

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is DerivedKeyInfo))
                return false;

            var other = obj as DerivedKeyInfo;
            if (other.Algorithm != this.Algorithm)
                return false;

            if (other.Iterations != this.Iterations)
                return false;

            if (other.Digest != this.Digest)
                return false;

            // The byte arrays are compared element by element, so separate arrays with the same
            // bytes count as equal.
            return other.Salt.SequenceEqual(this.Salt) &&
                other.Key.SequenceEqual(this.Key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only Salt and Key feed the hash; each byte is folded in as hash * 31 + b, and
                // unchecked lets overflow wrap. Example: Salt {1} and Key {2} give (17 * 31 + 1) *
                // 31 + 2 = 16370.
                int hash = 17;
                foreach (var b in Salt)
                    hash = hash * 31 + b;
                foreach (var b in Key)
                    hash = hash * 31 + b;
                return hash;
            }
        }
    }
}

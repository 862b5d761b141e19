using System;
using System.Collections;
using System.Collections.Generic;

namespace Dralevio.Collections.Specialized
{
    /// <summary>
    /// A sequence of bits, enumerable as bools. As bytes: the bit count (4 bytes, little
    /// endian), then the bits packed eight to a byte, lowest bit first.
    /// </summary>
    public class k_BitSet : IEnumerable<bool>
    {
        private readonly bool[] mk_Bits;

        public k_BitSet(bool[] ak_Bits)
        {
            mk_Bits = (bool[])ak_Bits.Clone();
        }

        public k_BitSet(byte[] ak_Bytes)
        {
            int li_Count = BitConverter.ToInt32(ak_Bytes, 0);
            mk_Bits = new bool[li_Count];
            for (int i = 0; i < li_Count; i++)
                mk_Bits[i] = (ak_Bytes[4 + i / 8] & (1 << (i % 8))) != 0;
        }

        public byte[] ToArray()
        {
            var lk_Bytes = new byte[4 + (mk_Bits.Length + 7) / 8];
            BitConverter.GetBytes(mk_Bits.Length).CopyTo(lk_Bytes, 0);
            for (int i = 0; i < mk_Bits.Length; i++)
                if (mk_Bits[i])
                    lk_Bytes[4 + i / 8] |= (byte)(1 << (i % 8));
            return lk_Bytes;
        }

        public IEnumerator<bool> GetEnumerator()
        {
            return ((IEnumerable<bool>)mk_Bits).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

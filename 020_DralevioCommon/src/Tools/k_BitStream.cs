using System;
using System.IO;

namespace Dralevio.Common.Tools
{
	/// <summary>
	/// Reads and writes bits over a byte stream, most significant bit of each byte first.
	/// Positions, offsets and counts are in bits. In the caller's buffer a run of bits inside one
	/// byte is that byte's number, right-aligned: Write(new byte[] { 5 }, 0, 5) writes 00101.
	/// A read past the end pads with zero bits and returns the number of bits really read.
	/// </summary>
	public class k_BitStream
	{
		private readonly Stream mk_Stream;
		private long ml_Position;

		public k_BitStream(Stream ak_Stream)
		{
			mk_Stream = ak_Stream ?? throw new ArgumentNullException(nameof(ak_Stream));
		}

		public long Length
		{
			get { return mk_Stream.Length * 8; }
		}

		public long Seek(long al_Offset, SeekOrigin ae_Origin)
		{
			long ll_Base = ae_Origin == SeekOrigin.Begin ? 0 : ae_Origin == SeekOrigin.Current ? ml_Position : Length;
			ml_Position = ll_Base + al_Offset;
			return ml_Position;
		}

		public void Write(byte[] ak_Buffer, int ai_BitOffset, int ai_BitCount)
		{
			ForEachChunk(ai_BitOffset, ai_BitCount, (li_Index, li_Shift, li_Bits) =>
			{
				int li_Value = (ak_Buffer[li_Index] >> li_Shift) & ((1 << li_Bits) - 1);
				for (int i = li_Bits - 1; i >= 0; i--)
					WriteBit(((li_Value >> i) & 1) != 0);
				return li_Bits;
			});
		}

		public int Read(byte[] ak_Buffer, int ai_BitOffset, int ai_BitCount)
		{
			return ForEachChunk(ai_BitOffset, ai_BitCount, (li_Index, li_Shift, li_Bits) =>
			{
				int li_Value = 0, li_Read = 0;
				for (int i = 0; i < li_Bits; i++)
				{
					li_Value <<= 1;
					if (ml_Position < Length)
					{
						li_Value |= ReadBit() ? 1 : 0;
						li_Read++;
					}
				}
				int li_Mask = ((1 << li_Bits) - 1) << li_Shift;
				ak_Buffer[li_Index] = (byte)((ak_Buffer[li_Index] & ~li_Mask) | ((li_Value << li_Shift) & li_Mask));
				return li_Read;
			});
		}

		/// <summary>Splits the bit range at byte boundaries; each chunk's bits sit at the top of its run.</summary>
		private static int ForEachChunk(int ai_BitOffset, int ai_BitCount, Func<int, int, int, int> ak_Action)
		{
			int li_Done = 0;
			while (ai_BitCount > 0)
			{
				int li_InByte = ai_BitOffset % 8;
				int li_Bits = Math.Min(8 - li_InByte, ai_BitCount);
				li_Done += ak_Action(ai_BitOffset / 8, li_InByte, li_Bits);
				ai_BitOffset += li_Bits;
				ai_BitCount -= li_Bits;
			}
			return li_Done;
		}

		private bool ReadBit()
		{
			mk_Stream.Position = ml_Position / 8;
			int li_Byte = mk_Stream.ReadByte();
			bool lb_Bit = ((li_Byte >> (7 - (int)(ml_Position % 8))) & 1) != 0;
			ml_Position++;
			return lb_Bit;
		}

		private void WriteBit(bool ab_Bit)
		{
			mk_Stream.Position = ml_Position / 8;
			int li_Byte = mk_Stream.Position < mk_Stream.Length ? mk_Stream.ReadByte() : 0;
			int li_Mask = 1 << (7 - (int)(ml_Position % 8));
			li_Byte = ab_Bit ? li_Byte | li_Mask : li_Byte & ~li_Mask;
			mk_Stream.Position = ml_Position / 8;
			mk_Stream.WriteByte((byte)li_Byte);
			ml_Position++;
		}
	}
}

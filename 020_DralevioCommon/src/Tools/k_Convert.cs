using System;
using System.Text;

namespace Dralevio.Common.Tools
{
	/// <summary>
	/// Converts base Dralevio.Common.Tools.k_ datatypes to and from other base datatypes.
	/// </summary>
	public class k_Convert
	{

		/// <summary>
		/// Converts the specified string, which encodes binary data as base-32 digits, to an equivalent 8-bit unsigned integer array.
		/// </summary>
		/// <param name="as_InString">The base-32 string to convert.</param>
		/// <param name="ak_OutArray">The array which has successfully encoded as_InString.</param>
		/// <returns>The number of bytes written to ak_OutArray.</returns>
		public static int FromBase32String(string as_InString, byte[] ak_OutArray)
		{

			if (as_InString == null)
			{
				throw new ArgumentNullException("as_InString");
			}

			if (ak_OutArray == null)
			{
				throw new ArgumentNullException("ak_OutArray");
			}

			return FromBase32CharArray(as_InString.ToCharArray(), ak_OutArray);
		}

		/// <summary>
		/// Converts the specified subset of a character array, which encodes binary data as base-32
		/// digits, and stores the results in a byte array.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of characters to convert from base-32.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// An array to include converted data.
		/// </param>
		/// <returns>
		/// An Int32 value specifying the number of objects returned in ak_OutArray.
		/// </returns>
		public static int FromBase32CharArray(char[] ak_InArray, int ai_OffsetIn, int ai_Length, byte[] ak_OutArray)
		{
			return FromBase32CharArray(ak_InArray, ai_OffsetIn, ai_Length, ak_OutArray, 0);
		}

		/// <summary>
		/// Converts the specified character array, which encodes binary data as base-32
		/// digits, and stores the results in a byte array.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of characters to convert from base-32.
		/// </param>
		/// <param name="ak_OutArray">
		/// An array to include converted data.
		/// </param>
		/// <returns>
		/// An Int32 value specifying the number of objects returned in ak_OutArray.
		/// </returns>
		public static int FromBase32CharArray(char[] ak_InArray, byte[] ak_OutArray)
		{

			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return FromBase32CharArray(ak_InArray, 0, ak_InArray.Length, ak_OutArray, 0);
		}

		/// <summary>
		/// Converts the specified subset of a character array, which encodes binary data as base-32
		/// digits, and stores the results in a byte array.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of characters to convert from base-32.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// An array to include converted data.
		/// </param>
		/// <param name="ai_OffsetOut">
		/// The offset in ak_OutArray at which to begin returning data.
		/// </param>
		/// <returns>
		/// An Int32 value specifying the number of objects returned in ak_OutArray.
		/// </returns>
		public static int FromBase32CharArray(char[] ak_InArray, int ai_OffsetIn, int ai_Length, byte[] ak_OutArray, int ai_OffsetOut)
		{
			return FromBase32CharArray(mk_Base32Table, ak_InArray, ai_OffsetIn, ai_Length, ak_OutArray, ai_OffsetOut);
		}

		/// <summary>
		/// Converts the specified subset of a character array, which encodes binary data as base-32
		/// digits, and stores the results in a byte array.
		/// </summary>
		/// <param name="ak_Base32Table">
		/// The table to use during encoding.
		/// </param>
		/// <param name="ak_InArray">
		/// An array of characters to convert from base-32.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// An array to include converted data.
		/// </param>
		/// <param name="ai_OffsetOut">
		/// The offset in ak_OutArray at which to begin returning data.
		/// </param>
		/// <returns>
		/// An Int32 value specifying the number of objects returned in ak_OutArray.
		/// </returns>
		public static int FromBase32CharArray(char[] ak_Base32Table, char[] ak_InArray, int ai_OffsetIn, int ai_Length, byte[] ak_OutArray, int ai_OffsetOut)
		{

			//Comparisons
			if (ak_Base32Table == null)
			{
				throw new ArgumentNullException("ak_Base32Table");
			}

			if (ak_Base32Table.Length < 32)
			{
				throw new ArgumentOutOfRangeException("ak_Base32Table");
			}

			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			if (ak_OutArray == null)
			{
				throw new ArgumentNullException("ak_OutArray");
			}

			if (ai_Length < 0)
			{
				throw new ArgumentOutOfRangeException("ai_Length");
			}

			if (ai_OffsetIn < 0)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetIn");
			}

			if (ai_OffsetOut < 0)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetOut");
			}

			int l_InputLength = ak_InArray.Length;

			if (ai_OffsetIn > l_InputLength - ai_Length)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetIn");
			}

			if (l_InputLength == 0)
			{
				return 0;
			}

			int l_OutputIndex = 0;

			using (System.IO.MemoryStream l_TempStream = new System.IO.MemoryStream(new byte[ai_Length], true))
			{
				//k_BitStream is using a MemoryStream as the output stream
			k_BitStream l_BitStream = new k_BitStream(l_TempStream);

				//Build the output array by turning groups of five characters into eight
				for (int i = ai_OffsetIn; i < ai_OffsetIn + ai_Length; i++)
				{
					int index = Array.IndexOf(ak_Base32Table, ak_InArray[i]);
					if (index == -1)
					{
						//Deal with cross platform line breaks
						if (ak_InArray[i] == '\r' || ak_InArray[i] == '\n')
						{
							continue;
						}
						else
						{
							throw new Exception("Could not transform the element: " + ak_InArray[i]);
						}
					}

					//Write 5 bits to l_BitStream
					Byte[] buffer = new byte[] { (byte)index };
					l_BitStream.Write(buffer, 0, 5);
					l_OutputIndex++;
				}
				//buffer is only meant to write a single byte.  The extra three bits of data
				//leftover will be null bytes of value zero.  We do not deal with them here, but rather
				//make sure that they are discarded when writing them to the output stream

				int outputBufferLength = ak_OutArray.Length;
				int RequiredOutputLength = CalculateBackOutputLength(l_OutputIndex);
				if (ai_OffsetOut > outputBufferLength - RequiredOutputLength)
				{
					throw new ArgumentOutOfRangeException("ai_OffsetOut");
				}
				l_BitStream.Seek(0, System.IO.SeekOrigin.Begin);

				//return the number of bytes actually written to the output
				return l_BitStream.Read(ak_OutArray, ai_OffsetOut * 8, RequiredOutputLength * 8) / 8;

			}

		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// The character array that the return data is to be stored in.
		/// </param>
		/// <param name="ai_OffsetOut">
		/// The offset in ak_OutArray at which to begin returning data.
		/// </param>
		public static int ToBase32CharArray(byte[] ak_InArray, int ai_OffsetIn, int ai_Length, char[] ak_OutArray, int ai_OffsetOut)
		{
			return ToBase32CharArray(ak_InArray, ai_OffsetIn, ai_Length, ak_OutArray, ai_OffsetOut, k_Convert.Base32FormattingOptions.None);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits. 
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ak_OutArray">
		/// The character array that the return data is to be stored in.
		/// </param>
		/// <param name="ae_Options">
		/// Either 
		/// Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		public static int ToBase32CharArray(byte[] ak_InArray, char[] ak_OutArray, k_Convert.Base32FormattingOptions ae_Options)
		{
			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return ToBase32CharArray(ak_InArray, 0, ak_InArray.Length, ak_OutArray, 0, ae_Options);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ak_OutArray">
		/// The character array that the return data is to be stored in.
		/// </param>
		public static int ToBase32CharArray(byte[] ak_InArray, char[] ak_OutArray)
		{
			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return ToBase32CharArray(ak_InArray, 0, ak_InArray.Length, ak_OutArray, 0, k_Convert.Base32FormattingOptions.None);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// The character array that the return data is to be stored in.
		/// </param>
		/// <param name="ai_OffsetOut">
		/// The offset in ak_OutArray at which to begin returning data.
		/// </param>
		/// <param name="ae_Options">
		/// Either 
		/// Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		public static int ToBase32CharArray(byte[] ak_InArray, int ai_OffsetIn, int ai_Length, char[] ak_OutArray, int ai_OffsetOut, k_Convert.Base32FormattingOptions ae_Options)
		{
			return ToBase32CharArray(mk_Base32Table, ak_InArray, ai_OffsetIn, ai_Length, ak_OutArray, ai_OffsetOut, ae_Options);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits. 
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_OffsetIn">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of bytes from ak_InArray to convert.
		/// </param>
		/// <param name="ak_OutArray">
		/// The character array that the return data is to be stored in.
		/// </param>
		/// <param name="ai_OffsetOut">
		/// The offset in ak_OutArray at which to begin returning data.
		/// </param>
		/// <param name="ak_Base32Table">
		/// The table to use during encoding.
		/// </param>
		/// <param name="ae_Options">
		/// Either Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		public static int ToBase32CharArray(char[] ak_Base32Table, byte[] ak_InArray, int ai_OffsetIn, int ai_Length, char[] ak_OutArray, int ai_OffsetOut, k_Convert.Base32FormattingOptions ae_Options)
		{
			if (ak_Base32Table == null)
			{
				throw new ArgumentNullException("ak_Base32Table");
			}

			if (ak_Base32Table.Length < 32)
			{
				throw new ArgumentOutOfRangeException("ak_Base32Table");
			}

			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			if (ak_OutArray == null)
			{
				throw new ArgumentNullException("ak_OutArray");
			}

			if (ai_Length < 0)
			{
				throw new ArgumentOutOfRangeException("ai_Length");
			}

			if (ai_OffsetIn < 0)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetIn");
			}

			if (ai_OffsetOut < 0)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetOut");
			}

			if ((ae_Options < k_Convert.Base32FormattingOptions.None) ||
			(ae_Options > k_Convert.Base32FormattingOptions.InsertLineBreaks))
			{
				throw new ArgumentException("ae_Options");
			}

			int l_InputLength = ak_InArray.Length;

			if (ai_OffsetIn > l_InputLength - ai_Length)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetIn");
			}

			if (l_InputLength == 0)
			{
				return 0;
			}

			bool l_InsertLineBreaks = (ae_Options == k_Convert.Base32FormattingOptions.InsertLineBreaks);
			int outputBufferLength = ak_OutArray.Length;
			int requiredOutputLength = CalculateOutputLength(ai_Length, l_InsertLineBreaks);
			if (ai_OffsetOut > outputBufferLength - requiredOutputLength)
			{
				throw new ArgumentOutOfRangeException("ai_OffsetOut");
			}

			using (System.IO.MemoryStream l_InputStream = new System.IO.MemoryStream(ak_InArray, ai_OffsetIn, ai_Length, false))
			{
				//k_BitStream is using a MemoryStream as the input stream
			k_BitStream l_BitStream = new k_BitStream(l_InputStream);

				//Build the output array by turning groups of eight bytes into five base32 characters
				Byte[] buffer = new Byte[1];
				int l_OutputIndex = ai_OffsetOut;
				int l_LineLen = 0;
				while (l_BitStream.Read(buffer, 0, 5) > 0)
				{
					if (l_InsertLineBreaks)
					{
						if (l_LineLen == 76)
						{
							ak_OutArray[l_OutputIndex++] = '\r';
							ak_OutArray[l_OutputIndex++] = '\n';
							l_LineLen = 0;
						}

						l_LineLen++;
					}

					ak_OutArray[l_OutputIndex++] = ak_Base32Table[buffer[0]];
				}

				return l_OutputIndex - ai_OffsetOut;
			}


		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation that is encoded with base-32 digits.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		public static string ToBase32String(byte[] ak_InArray)
		{
			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return ToBase32String(ak_InArray, 0, ak_InArray.Length, k_Convert.Base32FormattingOptions.None);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with Base32 digits. A parameter specifies whether to insert line breaks
		/// in the return value.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ae_Options">
		/// Either 
		/// Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		public static string ToBase32String(byte[] ak_InArray, k_Convert.Base32FormattingOptions ae_Options)
		{
			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return ToBase32String(ak_InArray, 0, ak_InArray.Length, ae_Options);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with base-32 digits. Parameters specify the subset as an offset in the input
		/// array, and the number of elements in the array to convert.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_Offset">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of elements of ak_InArray to convert.
		/// </param>
		public static string ToBase32String(byte[] ak_InArray, int ai_Offset, int ai_Length)
		{
			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			return ToBase32String(ak_InArray, ai_Offset, ai_Length, k_Convert.Base32FormattingOptions.None);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with base-32 digits. Parameters specify the subset as an offset in the input array,
		/// the number of elements in the array to convert, and whether to insert line breaks in the return value.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_Offset">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of elements of ak_InArray to convert.
		/// </param>
		/// <param name="ae_Options">
		/// Either 
		/// Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		public static string ToBase32String(byte[] ak_InArray, int ai_Offset, int ai_Length, k_Convert.Base32FormattingOptions ae_Options)
		{
			return ToBase32String(mk_Base32Table, ak_InArray, ai_Offset, ai_Length, ae_Options);
		}

		/// <summary>
		/// Converts an array of 8-bit unsigned integers to its equivalent string representation
		/// that is encoded with base-32 digits. Parameters specify the subset as an offset in the input
		/// array, the number of elements in the array to convert, and whether to insert line breaks
		/// in the return value.
		/// </summary>
		/// <param name="ak_InArray">
		/// An array of 8-bit unsigned integers.
		/// </param>
		/// <param name="ai_Offset">
		/// An offset in ak_InArray.
		/// </param>
		/// <param name="ai_Length">
		/// The number of elements of ak_InArray to convert.
		/// </param>
		/// <param name="ae_Options">
		/// Either 
		/// Base32FormattingOptions.InsertLineBreaks or Base32FormattingOptions.None.
		/// </param>
		/// <param name="ak_Base32Table">
		/// The table to use during encoding.
		/// </param>
		public static string ToBase32String(char[] ak_Base32Table, byte[] ak_InArray, int ai_Offset, int ai_Length, k_Convert.Base32FormattingOptions ae_Options)
		{

			if (ak_InArray == null)
			{
				throw new ArgumentNullException("ak_InArray");
			}

			if (ai_Length < 0)
			{
				throw new ArgumentOutOfRangeException("ai_Length");
			}

			if (ai_Offset < 0)
			{
				throw new ArgumentOutOfRangeException("ai_Offset");
			}

			int l_InputLength = ak_InArray.Length;

			if (ai_Offset > l_InputLength - ai_Length)
			{
				throw new ArgumentOutOfRangeException("ai_Offset");
			}

			if ((ae_Options < k_Convert.Base32FormattingOptions.None) ||
			(ae_Options > k_Convert.Base32FormattingOptions.InsertLineBreaks))
			{
				throw new ArgumentException("ae_Options");
			}

			if (l_InputLength == 0)
			{
				return string.Empty;
			}

			//Calculate buffer length
			bool l_InsertLineBreaks = (ae_Options == k_Convert.Base32FormattingOptions.InsertLineBreaks);
			int l_BufferLength = CalculateOutputLength(ai_Length, l_InsertLineBreaks);
			char[] l_OutArray = new char[l_BufferLength];

			int l_Elements = ToBase32CharArray(ak_Base32Table, ak_InArray, ai_Offset, ai_Length, l_OutArray, 0, ae_Options);

			StringBuilder l_Output = new StringBuilder(l_Elements);
			l_Output.Append(l_OutArray, 0, l_Elements);

			return l_Output.ToString();
		}


		//Helper functions


		//Convert a value rounded to its nearest correct value in increments of 5 (as we need to convert into base32
		//characters for storage and an octet is not evenly divisible by base32 results (5 bits)).
		private static int CalculateOutputLength(int ai_InputLength, bool ai_InsertLineBreaks)
		{
			int temp = (ai_InputLength * 8) / 5;
			temp += ((ai_InputLength * 8) % 5) != 0 ? 1 : 0;

			if (temp == 0 || !ai_InsertLineBreaks)
			{
				return temp;
			}

			int lineBreakCount = temp / 76;
			if ((temp % 76) == 0)
			{
				lineBreakCount--;
			}

			return temp + (lineBreakCount * 2);
		}

		private static int CalculateBackOutputLength(int ai_InputLength)
		{
			return ((ai_InputLength * 5) / 8);
		}


		//Encoding and Decoding tables and fields
		static char[] mk_Base32Table;

		static k_Convert()
		{
			mk_Base32Table = new char[]{'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 
										'R', 'S', 'T', 'U', 'W', 'V', 'X', 'Y', 'Z', '2', '3', '4', '5', '6', '7', 
										'8', '9'};
		}

		/// <summary>
		/// Specifies whether to insert line breaks in the return value.
		/// </summary>
		[Flags]
		public enum Base32FormattingOptions
		{
			/// <summary>
			/// Do not insert line breaks in the return value.
			/// </summary>
			None = 0,


			/// <summary>
			/// Insert line breaks in the return value.
			/// </summary>
			InsertLineBreaks = 1
		}

	}
}

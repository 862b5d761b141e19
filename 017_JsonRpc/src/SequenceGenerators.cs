/*
 * Three chained integer sequences: a doubling sequence feeds a transformed running sum, which
 * feeds a capped checksum sequence that StringPool folds into its key.
 */
using System.Collections;
using System.Collections.Generic;

internal static class SequenceGenerators
{
	internal sealed class DoublingSequence : IEnumerable<int>
	{
		public IEnumerator<int> GetEnumerator()
		{
			// Yields 1, 2, 4, 8, 16, 32, then 64 is replaced by 5, giving 5, 10, 20, 40 and
			// onward; it never ends, so callers must stop it.
			int value = 1;
			while (true)
			{
				yield return value;
				value += value;
				if (value == 64)
				{
					value = 5;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	internal sealed class TransformedSequence : IEnumerable<int>
	{
		public int Count;

		public IEnumerator<int> GetEnumerator()
		{
			return Enumerate(Count);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Yields exactly count values only when count is positive; at zero or below the decrement
		/// never reaches zero and the loop runs as long as the source does.
		/// </summary>
		private static IEnumerator<int> Enumerate(int count)
		{
			int previous = 0;
			int sum = 1;
			foreach (int item in new DoublingSequence())
			{
				yield return sum;
				count--;
				if (count == 0)
				{
					yield break;
				}
				int last = sum;
				// Operator precedence makes this (last + previous + count) XOR (constant + item),
				// with unchecked wraparound.
				sum = last + previous + count ^ -1358275320 + item;
				previous = last;
			}
		}
	}

	internal sealed class ChecksumSequence : IEnumerable<int>
	{
		public int Seed;

		public IEnumerator<int> GetEnumerator()
		{
			return Enumerate(Seed);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private static IEnumerator<int> Enumerate(int seed)
		{
			// Caps output at seven values even when the inner sequence would run longer.
			int remaining = 7;
			foreach (int item in new TransformedSequence { Count = seed })
			{
				int value = item ^ seed;
				if ((value & 3) == 0)
				{
					value ^= 2005660044;
				}
				remaining--;
				// Tested on the value after the first XOR, so both masks can apply to one element.
				if ((value & 15) == 0)
				{
					value ^= -1189707964;
				}
				yield return value;
				if (remaining == 0)
				{
					yield break;
				}
			}
		}
	}
}

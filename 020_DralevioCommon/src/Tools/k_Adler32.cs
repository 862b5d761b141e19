using System.IO;

namespace Dralevio.Common.Tools
{
	/// <summary>Adler-32 checksum of a stream's content.</summary>
	public static class k_Adler32
	{
		private const uint Modulus = 65521;

		public static uint Calculate(Stream ak_Stream)
		{
			uint lui_A = 1, lui_B = 0;
			var lk_Buffer = new byte[8192];
			int li_Read;
			while ((li_Read = ak_Stream.Read(lk_Buffer, 0, lk_Buffer.Length)) > 0)
			{
				for (int i = 0; i < li_Read; i++)
				{
					lui_A = (lui_A + lk_Buffer[i]) % Modulus;
					lui_B = (lui_B + lui_A) % Modulus;
				}
			}
			return (lui_B << 16) | lui_A;
		}
	}
}

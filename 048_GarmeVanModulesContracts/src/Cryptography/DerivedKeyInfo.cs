/*
 * Describes a derived key: the key bytes, the salt, the iteration count, and the algorithm and
 * digest names.
 */
namespace GarmeVan.Modules.Contracts.Cryptography
{
	public class DerivedKeyInfo
	{
		public string Algorithm
		{
			get;
			set;
		} = HardcodedNames.SHA512AlgorithmNameCamelCase;


		/// <summary>
		/// Key and Salt stay null until a caller sets them; only the other three members have
		/// defaults.
		/// </summary>
		public byte[] Key
		{
			get;
			set;
		}

		public int Iterations
		{
			get;
			set;
		} = 10000;


		public byte[] Salt
		{
			get;
			set;
		}

		public string Digest
		{
			get;
			set;
		} = HardcodedNames.SHA256AlgorithmName;

	}
}

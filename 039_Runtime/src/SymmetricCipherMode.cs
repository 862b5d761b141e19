using System.Security.Cryptography;

internal sealed class SymmetricCipherMode : IMeasuredSource
{
	private SymmetricEngine engine;

	private readonly int count;

	private readonly int capacity;

	public int Count
	{
		get
		{
			return this.count;
		}
	}

	public int Capacity
	{
		get
		{
			return this.capacity;
		}
	}

	public SymmetricCipherMode(bool useEncryption, fn cipherMode)
	{
		this.engine = new SymmetricEngine();
		this.engine.hBXIN4XVIa0ULjHclJt8tVNiW0(useEncryption, cipherMode);
		this.count = this.engine.Q;
		this.capacity = this.engine.g;
	}

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, RandomNumberGenerator randomNumberGenerator)
	{
		CipherState state = this.engine.BhiB1mwksstaHnLiXSQ4NSd(inputBuffer, inputOffset, inputCount);
		CipherState state2 = this.engine.lFHM8NyvyuxL94nky4NkmK9r(state);
		return this.engine.TbJAKFO4oHjxuQzePk(state2, outputBuffer, outputOffset);
	}
}

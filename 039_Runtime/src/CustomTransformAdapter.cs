internal sealed class CustomTransformAdapter : CryptoTransformBase
{
	private readonly ICipherTransform inner;

	public CustomTransformAdapter(ICipherTransform transform)
	{
		this.inner = transform;
	}

	public override void Dispose()
	{
		this.inner.Reset();
	}

	public override bool IsReusable
	{
		get
		{
			return true;
		}
	}

	public override int BlockSize
	{
		get
		{
			return this.inner.GetBlockSize();
		}
	}

	public override int ProcessBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		return this.inner.EncryptBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	public override byte[] FinishBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		return this.inner.sc2cu92ktgsb58jdwhrzcauqjmcc9c2rV6ACkgutL17Ka0ViBVegoeEwzj1APP(inputBuffer, inputOffset, inputCount);
	}
}

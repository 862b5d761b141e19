using System.Security.Cryptography;

internal sealed class CryptoTransformAdapter : CryptoTransformBase
{
	private ICryptoTransform inner;

	public CryptoTransformAdapter(ICryptoTransform transform)
	{
		this.inner = transform;
	}

	public override void Dispose()
	{
		this.inner.Dispose();
	}

	public override bool IsReusable
	{
		get
		{
			return this.inner.CanReuseTransform;
		}
	}

	public override int BlockSize
	{
		get
		{
			return this.inner.InputBlockSize;
		}
	}

	public override int ProcessBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		return this.inner.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	public override byte[] FinishBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		return this.inner.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
	}
}

using System;
using System.IO;
using NativeWin32;

internal sealed partial class XorStream : BaseStream
{
	public XorStream(Stream stream, int seed)
	{
		this.innerStream = stream;
		this.key = (seed ^ -559030707);
	}

	public Stream BaseStream2
	{
		get
		{
			return this.innerStream;
		}
	}

	public override bool CanRead
	{
		get
		{
			return this.BaseStream2.CanRead;
		}
	}

	public override bool CanSeek
	{
		get
		{
			return this.BaseStream2.CanSeek;
		}
	}

	public override bool CanWrite
	{
		get
		{
			return this.BaseStream2.CanWrite;
		}
	}

	public override void Flush()
	{
		this.BaseStream2.Flush();
	}

	public override long Length
	{
		get
		{
			return this.BaseStream2.Length;
		}
	}

	public override long Position
	{
		get
		{
			return this.BaseStream2.Position;
		}
		set
		{
			this.BaseStream2.Position = value;
		}
	}

	private byte XorByte(byte value, uint position)
	{
		byte b = (byte)(this.key ^ (int)position);
		return (byte)(value ^ b);
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		uint start = (uint)this.Length;
		byte[] array = new byte[count];
		for (uint i = 0u; i < (uint)count; i += 1u)
		{
			array[(int)i] = this.XorByte(buffer[offset + (int)i], start + i);
		}
		this.BaseStream2.Write(array, 0, count);
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		uint position = (uint)this.Length;
		int result = this.BaseStream2.Read(buffer, offset, count);
		int end = offset + result;
		for (int i = offset; i < end; i++)
		{
			buffer[i] = this.XorByte(buffer[i], position++);
		}
		return result;
	}

	public override long Seek(long offset, int origin)
	{
		SeekOrigin seekOrigin;
		switch (origin)
		{
		case 0:
			seekOrigin = SeekOrigin.Begin;
			break;
		case 1:
			seekOrigin = SeekOrigin.Current;
			break;
		case 2:
			seekOrigin = SeekOrigin.End;
			break;
		default:
			throw new ArgumentException();
		}
		return this.BaseStream2.Seek(offset, seekOrigin);
	}

	public override void SetLength(long length)
	{
		this.BaseStream2.SetLength(length);
	}
}

using System;
using NativeWin32;

internal sealed partial class IntPair : FlagBase
{
	public int Flags
	{
		get
		{
			return this.flags;
		}
		set
		{
			this.flags = value;
		}
	}

	public int SecondValue
	{
		get
		{
			return this.secondValue;
		}
		set
		{
			this.secondValue = value;
		}
	}

	public override byte Tag
	{
		get
		{
			return 3;
		}
	}
}

using System;

internal sealed partial class StringHolder : FlagBase
{
	public string Flags
	{
		get
		{
			return this.text;
		}
		set
		{
			this.text = value;
		}
	}

	public override byte Tag
	{
		get
		{
			return 4;
		}
	}
}

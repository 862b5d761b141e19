using System;
using NativeWin32;

internal sealed partial class Int64Box : StackValue
{
	public Int64Box(long value)
		: this()
	{
		this.int64Value = value;
	}

	public long Int64Value
	{
		get
		{
			return this.int64Value;
		}
		set
		{
			this.int64Value = value;
		}
	}

	public override object BoxedValue
	{
		get
		{
			return this.Int64Value;
		}
		set
		{
			if (value is ulong)
			{
				this.Int64Value = (long)((ulong)value);
				return;
			}
			if (value is float)
			{
				this.Int64Value = (long)((float)value);
				return;
			}
			if (value is double)
			{
				this.Int64Value = (long)((double)value);
				return;
			}
			this.Int64Value = Convert.ToInt64(value);
		}
	}

	public override StackValue Clone()
	{
		return new Int64Box
		{
			Int64Value = this.int64Value,
			Token = this.Token
		};
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 0:
			this.Int64Value = (long)((NativeIntBox)source).NativeValue;
			break;
		case 1:
			this.Int64Value = (long)((Int32Variant)source).Value;
			break;
		case 3:
			this.Int64Value = (long)((UInt32Value)source).UInt32Value2;
			break;
		case 7:
			this.Int64Value = Convert.ToInt64(((ObjectBox)source).Payload);
			break;
		case 8:
			this.Int64Value = (long)((DoubleValue)source).DoubleValue2;
			break;
		case 12:
			this.Int64Value = (long)((ByteValue)source).ByteValue2;
			break;
		case 13:
			this.Int64Value = ((Int64Box)source).Int64Value;
			break;
		case 14:
			this.Int64Value = (long)((UInt64Value)source).UInt64Value2;
			break;
		case 15:
			this.Int64Value = (long)Convert.ToByte(((BooleanVariant)source).Value);
			break;
		case 16:
			this.Int64Value = (long)((UInt16Variant)source).Value;
			break;
		case 17:
			this.Int64Value = (long)((SByteBox)source).SByteValue;
			break;
		case 19:
			this.Int64Value = Convert.ToInt64(((EnumBox)source).EnumValue);
			break;
		case 20:
			this.Int64Value = (long)(ulong)((NativeUIntBox)source).NativeValue;
			break;
		case 22:
			this.Int64Value = (long)((SingleBox)source).SingleValue;
			break;
		case 26:
			this.Int64Value = (long)((Int16Value)source).Int16Value2;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

using System;
using NativeWin32;

internal sealed partial class SingleBox : StackValue
{
	public float SingleValue
	{
		get
		{
			return this.singleValue;
		}
		set
		{
			this.singleValue = value;
		}
	}

	public override object BoxedValue
	{
		get
		{
			return this.SingleValue;
		}
		set
		{
			this.SingleValue = System.Convert.ToSingle(value);
		}
	}

	public override StackValue Clone()
	{
		return new SingleBox
		{
			SingleValue = this.singleValue,
			Token = this.Token
		};
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 1:
			this.SingleValue = ((Int32Variant)source).Value;
			break;
		case 3:
			this.SingleValue = (float)((UInt32Value)source).UInt32Value2;
			break;
		case 7:
			this.SingleValue = (float)((ObjectBox)source).Payload;
			break;
		case 8:
			this.SingleValue = (float)((DoubleValue)source).DoubleValue2;
			break;
		case 12:
			this.SingleValue = ((ByteValue)source).ByteValue2;
			break;
		case 13:
			this.SingleValue = ((Int64Box)source).Int64Value;
			break;
		case 14:
			this.SingleValue = (float)((UInt64Value)source).UInt64Value2;
			break;
		case 16:
			this.SingleValue = ((UInt16Variant)source).Value;
			break;
		case 17:
			this.SingleValue = ((SByteBox)source).SByteValue;
			break;
		case 19:
			this.SingleValue = System.Convert.ToSingle(((EnumBox)source).EnumValue);
			break;
		case 22:
			this.SingleValue = ((SingleBox)source).SingleValue;
			break;
		case 26:
			this.SingleValue = ((Int16Value)source).Int16Value2;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

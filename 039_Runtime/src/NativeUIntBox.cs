using System;

internal sealed partial class NativeUIntBox : StackValue
{
	public UIntPtr NativeValue
	{
		get
		{
			return this.nativeValue;
		}
		set
		{
			this.nativeValue = value;
		}
	}

	public override StackValue Clone()
	{
		return new NativeUIntBox
		{
			NativeValue = this.nativeValue,
			Token = this.Token
		};
	}

	public override object BoxedValue
	{
		get
		{
			return this.NativeValue;
		}
		set
		{
			this.NativeValue = (UIntPtr)value;
		}
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 1:
			this.NativeValue = (UIntPtr)(ulong)((Int32Variant)source).Value;
			break;
		case 3:
			this.NativeValue = (UIntPtr)((UInt32Value)source).UInt32Value2;
			break;
		case 7:
			this.NativeValue = (UIntPtr)((ObjectBox)source).Payload;
			break;
		case 8:
			this.NativeValue = (UIntPtr)(ulong)((DoubleValue)source).DoubleValue2;
			break;
		case 12:
			this.NativeValue = (UIntPtr)(uint)((ByteValue)source).ByteValue2;
			break;
		case 13:
			this.NativeValue = (UIntPtr)(ulong)((Int64Box)source).Int64Value;
			break;
		case 14:
			this.NativeValue = (UIntPtr)((UInt64Value)source).UInt64Value2;
			break;
		case 16:
			this.NativeValue = (UIntPtr)(uint)((UInt16Variant)source).Value;
			break;
		case 19:
			this.NativeValue = new UIntPtr(Convert.ToUInt64(((EnumBox)source).EnumValue));
			break;
		case 20:
			this.NativeValue = ((NativeUIntBox)source).NativeValue;
			break;
		case 22:
			this.NativeValue = (UIntPtr)(ulong)((SingleBox)source).SingleValue;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

using System;
using NativeWin32;

internal sealed partial class NativeIntBox : StackValue
{
	public IntPtr NativeValue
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
		return new NativeIntBox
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
			this.NativeValue = (IntPtr)value;
		}
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 0:
			this.NativeValue = ((NativeIntBox)source).NativeValue;
			break;
		case 1:
			this.NativeValue = (IntPtr)((Int32Variant)source).Value;
			break;
		case 3:
			this.NativeValue = (IntPtr)(long)((UInt32Value)source).UInt32Value2;
			break;
		case 7:
			this.NativeValue = (IntPtr)((ObjectBox)source).Payload;
			break;
		case 8:
			this.NativeValue = (IntPtr)(long)((DoubleValue)source).DoubleValue2;
			break;
		case 12:
			this.NativeValue = (IntPtr)(int)((ByteValue)source).ByteValue2;
			break;
		case 13:
			this.NativeValue = (IntPtr)((Int64Box)source).Int64Value;
			break;
		case 14:
			this.NativeValue = (IntPtr)(long)((UInt64Value)source).UInt64Value2;
			break;
		case 16:
			this.NativeValue = (IntPtr)(int)((UInt16Variant)source).Value;
			break;
		case 17:
			this.NativeValue = (IntPtr)(int)((SByteBox)source).SByteValue;
			break;
		case 19:
			this.NativeValue = new IntPtr(Convert.ToInt64(((EnumBox)source).EnumValue));
			break;
		case 21:
		{
			MethodValue methodValue = (MethodValue)source;
			this.NativeValue = methodValue.GetFunctionPointer();
			break;
		}
		case 22:
			this.NativeValue = (IntPtr)(long)((SingleBox)source).SingleValue;
			break;
		case 26:
			this.NativeValue = (IntPtr)(int)((Int16Value)source).Int16Value2;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

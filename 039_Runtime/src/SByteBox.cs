using System;
using NativeWin32;

internal sealed partial class SByteBox : StackValue
{
	public sbyte SByteValue
	{
		get
		{
			return this.sbyteValue;
		}
		set
		{
			this.sbyteValue = value;
		}
	}

	public override object BoxedValue
	{
		get
		{
			return this.SByteValue;
		}
		set
		{
			if (value is byte)
			{
				this.SByteValue = (sbyte)((byte)value);
				return;
			}
			if (value is short)
			{
				this.SByteValue = (sbyte)((short)value);
				return;
			}
			if (value is int)
			{
				this.SByteValue = (sbyte)((int)value);
				return;
			}
			if (value is long)
			{
				this.SByteValue = (sbyte)((long)value);
				return;
			}
			if (value is ushort)
			{
				this.SByteValue = (sbyte)((ushort)value);
				return;
			}
			if (value is uint)
			{
				this.SByteValue = (sbyte)((uint)value);
				return;
			}
			if (value is ulong)
			{
				this.SByteValue = (sbyte)((ulong)value);
				return;
			}
			if (value is float)
			{
				this.SByteValue = (sbyte)((float)value);
				return;
			}
			if (value is double)
			{
				this.SByteValue = (sbyte)((double)value);
				return;
			}
			this.SByteValue = Convert.ToSByte(value);
		}
	}

	public override StackValue Clone()
	{
		return new SByteBox
		{
			SByteValue = this.sbyteValue,
			Token = this.Token
		};
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 0:
			this.SByteValue = (sbyte)(int)((NativeIntBox)source).NativeValue;
			break;
		case 1:
			this.SByteValue = (sbyte)((Int32Variant)source).Value;
			break;
		case 3:
			this.SByteValue = (sbyte)((UInt32Value)source).UInt32Value2;
			break;
		case 7:
			this.SByteValue = Convert.ToSByte(((ObjectBox)source).Payload);
			break;
		case 8:
			this.SByteValue = (sbyte)((DoubleValue)source).DoubleValue2;
			break;
		case 12:
			this.SByteValue = (sbyte)((ByteValue)source).ByteValue2;
			break;
		case 13:
			this.SByteValue = (sbyte)((Int64Box)source).Int64Value;
			break;
		case 14:
			this.SByteValue = (sbyte)((UInt64Value)source).UInt64Value2;
			break;
		case 15:
			this.SByteValue = Convert.ToSByte(((BooleanVariant)source).Value);
			break;
		case 16:
			this.SByteValue = (sbyte)((UInt16Variant)source).Value;
			break;
		case 17:
			this.SByteValue = ((SByteBox)source).SByteValue;
			break;
		case 19:
			this.SByteValue = Convert.ToSByte(((EnumBox)source).EnumValue);
			break;
		case 22:
			this.SByteValue = (sbyte)((SingleBox)source).SingleValue;
			break;
		case 26:
			this.SByteValue = (sbyte)((Int16Value)source).Int16Value2;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}

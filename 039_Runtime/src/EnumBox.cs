using System;
using NativeWin32;

internal sealed partial class EnumBox : StackValue
{
	public EnumBox(Enum value)
		:this()
	{
		this.enumValue = value ?? (Enum)EnumBox.DefaultEnum.Value;
	}

	public Enum EnumValue
	{
		get
		{
			return this.enumValue;
		}
		set
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			this.enumValue = value;
		}
	}

	public override object BoxedValue
	{
		get
		{
			return this.EnumValue;
		}
		set
		{
			this.EnumValue = (Enum)Enum.Parse(this.EnumValue.GetType(), value.ToString());
		}
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		switch (source.Kind)
		{
		case 1:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((Int32Variant)source).Value);
			break;
		case 3:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((UInt32Value)source).UInt32Value2);
			break;
		case 7:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((ObjectBox)source).Payload);
			break;
		case 12:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((ByteValue)source).ByteValue2);
			break;
		case 13:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((Int64Box)source).Int64Value);
			break;
		case 14:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((UInt64Value)source).UInt64Value2);
			break;
		case 16:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((UInt16Variant)source).Value);
			break;
		case 17:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((SByteBox)source).SByteValue);
			break;
		case 19:
		{
			Type type = this.enumValue.GetType();
			Enum @enum = ((EnumBox)source).EnumValue;
			if (@enum.GetType() == type)
			{
				this.EnumValue = @enum;
			}
			else
			{
				this.EnumValue = (Enum)Enum.ToObject(type, @enum);
			}
			break;
		}
		case 26:
			this.EnumValue = (Enum)Enum.ToObject(this.enumValue.GetType(), ((Int16Value)source).Int16Value2);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override StackValue Clone()
	{
		return new EnumBox(this.enumValue)
		{
			Token = this.Token
		};
	}
}

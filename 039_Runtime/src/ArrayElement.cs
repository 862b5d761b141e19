using System;
using NativeWin32;

internal sealed partial class ArrayElement : TypedValue
{
	public Array ValueType
	{
		get
		{
			return this.array;
		}
		set
		{
			this.array = value;
		}
	}

	public long Payload
	{
		get
		{
			return this.index;
		}
		set
		{
			this.index = value;
		}
	}

	public override object Element
	{
		get
		{
			return this.array.GetValue(new long[]
			{
				this.index
			});
		}
		set
		{
			this.array.SetValue(value, new long[]
			{
				this.index
			});
		}
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		if (source.Kind != 24)
		{
			throw new ArgumentOutOfRangeException();
		}
		ArrayElement element = (ArrayElement)source;
		this.ValueType = element.ValueType;
		this.Payload = element.Payload;
		base.ValueType = ((TypedValue)element).ValueType;
		return this;
	}

	public override StackValue Clone()
	{
		ArrayElement element = new ArrayElement
		{
			ValueType = this.array,
			Payload = this.index
		};
		((TypedValue)element).ValueType = base.ValueType;
		element.Token = this.Token;
		return element;
	}

	public override bool IsSameLocation(TypedValue other)
	{
		ArrayElement element = (ArrayElement)other;
		return this.index == element.index && this.array == element.array;
	}
}

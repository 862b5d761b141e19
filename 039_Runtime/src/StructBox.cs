using System;
using System.Reflection;

internal sealed partial class StructBox : StackValue
{
	public StructBox(object value)
		: base(25)
	{
		if (value != null && !(value is ValueType))
		{
			throw new ArgumentException();
		}
		this.payload = value;
	}

	public object Payload
	{
		get
		{
			return this.payload;
		}
		set
		{
			if (value != null && !(value is ValueType))
			{
				throw new ArgumentException();
			}
			this.payload = value;
		}
	}

	public override object BoxedValue
	{
		get
		{
			return this.Payload;
		}
		set
		{
			this.Payload = value;
		}
	}

	private static bool CanCopyFields(Type type)
	{
		if (type.IsGenericType && type.Namespace == StringTable.GetString(-1276475956))
		{
			string name = type.Name;
			if (name == StringTable.GetString(-1276475911) || name == StringTable.GetString(-1276475930))
			{
				return false;
			}
		}
		return true;
	}

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		int kind = source.Kind;
		if (kind == 7)
		{
			this.Payload = ((ObjectBox)source).Payload;
		}
		else if (kind == 25)
		{
			object sourcePayload = ((StructBox)source).Payload;
			object targetPayload = this.Payload;
			if (targetPayload != null && sourcePayload != null)
			{
				Type type = targetPayload.GetType();
				if (!type.IsPrimitive && !type.IsEnum && type == sourcePayload.GetType() && StructBox.CanCopyFields(type))
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						field.SetValue(targetPayload, field.GetValue(sourcePayload));
					}
					return this;
				}
			}
			this.Payload = sourcePayload;
		}
		else
		{
			this.Payload = source.RawValue;
		}
		return this;
	}

	public override StackValue Clone()
	{
		return new StructBox(this.payload)
		{
			Token = this.Token
		};
	}
}

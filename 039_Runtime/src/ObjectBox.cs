using NativeWin32;

internal sealed partial class ObjectBox : StackValue
{
	public object Payload
	{
		get
		{
			return this.payload;
		}
		set
		{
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

	public override StackValue AssignFrom(StackValue source)
	{
		this.Token = source.Token;
		this.Payload = source.RawValue;
		return this;
	}

	public override StackValue Clone()
	{
		return new ObjectBox
		{
			Payload = this.payload,
			Token = this.Token
		};
	}
}

internal struct KeyIndex
{
	private int id;

	private readonly byte tag;

	public int Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public byte Tag
	{
		get
		{
			return this.tag;
		}
	}

	public KeyIndex(int id, byte tag)
	{
		this.id = id;
		this.tag = tag;
	}

	public override bool Equals(object obj)
	{
		if (obj is KeyIndex)
		{
			KeyIndex other = (KeyIndex)obj;
			return this.IsEqualTo(other);
		}
		return false;
	}

	public bool IsEqualTo(KeyIndex roundKey)
	{
		return roundKey.Id == this.Id;
	}

	public static bool operator ==(KeyIndex a, KeyIndex b)
	{
		return a.IsEqualTo(b);
	}

	public static bool operator !=(KeyIndex a, KeyIndex b)
	{
		return !(a == b);
	}

	public override int GetHashCode()
	{
		return Id.GetHashCode();
	}

	public override string ToString()
	{
		return Id.ToString();
	}
}

/// <summary>
/// Wraps a non-empty byte segment as a key. The constructor throws ArgumentException for an empty
/// segment and marks the instance initialized, so only a default instance reports IsInitialized
/// false and fails EnsureInitialized. Equality and hash code come from the bytes alone. The
/// implicit conversion to ByteSegment returns them without checking initialization.
/// </summary>
internal struct PseudoRandomKey : System.IEquatable<PseudoRandomKey>
{
	[Rebex.Utils.ReadOnlyField]
	private ByteSegment<byte> keyBytes;

	[Rebex.Utils.ReadOnlyField]
	private bool isInitialized;

	public PseudoRandomKey(ByteSegment<byte> key)
	{
		if (key.IsEmpty)
			throw new System.ArgumentException("key");

		this.keyBytes = key;
		this.isInitialized = true;
	}

	public ByteSegment<byte> KeyBytes
	{
		get { return this.keyBytes; }
	}

	public bool IsInitialized
	{
		get { return this.isInitialized; }
	}

	public void EnsureInitialized()
	{
		if (!this.IsInitialized)
		{
			TlsThrowHelper.ThrowInvalidState<PseudoRandomKey>();
		}
	}

	public bool Equals(PseudoRandomKey other)
	{
		return this.KeyBytes.Equals(other.KeyBytes);
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj)) return false;
		return obj is PseudoRandomKey && Equals((PseudoRandomKey)obj);
	}

	public override int GetHashCode()
	{
		return this.KeyBytes.GetHashCode();
	}

	public static implicit operator ByteSegment<byte>(PseudoRandomKey prk)
	{
		return prk.KeyBytes;
	}
}

/// <summary>
/// Holds a non-empty byte segment as key material. The constructor throws on an empty segment and
/// sets isInitialized, so only a default instance is uninitialized. Conversions to ByteSegment and
/// to PseudoRandomKey call EnsureInitialized first. Conversions from PseudoRandomKey and DerivedKey
/// go through the constructor, so their bytes must be non-empty. Equality and hash code come from
/// the bytes only.
/// </summary>
internal struct Secret : System.IEquatable<Secret>
{
	[Rebex.Utils.ReadOnlyField]
	private ByteSegment<byte> bytes;

	[Rebex.Utils.ReadOnlyField]
	private bool isInitialized;

	public Secret(ByteSegment<byte> secret)
	{
		if (secret.IsEmpty)
			throw new System.ArgumentNullException("secret");

		this.bytes = secret;
		this.isInitialized = true;
	}

	public bool IsInitialized
	{
		get { return this.isInitialized; }
	}

	public ByteSegment<byte> Bytes
	{
		get { return this.bytes; }
	}

	public void EnsureInitialized()
	{
		if (!this.IsInitialized)
		{
			TlsThrowHelper.ThrowInvalidState<Secret>();
		}
	}

	public bool Equals(Secret other)
	{
		return this.Bytes.Equals(other.Bytes);
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj)) return false;
		return obj is Secret && Equals((Secret)obj);
	}

	public override int GetHashCode()
	{
		return this.Bytes.GetHashCode();
	}

	public static implicit operator ByteSegment<byte>(Secret secret)
	{
		secret.EnsureInitialized();
		return secret.Bytes;
	}

	public static implicit operator PseudoRandomKey(Secret secret)
	{
		secret.EnsureInitialized();
		return new PseudoRandomKey(secret.Bytes);
	}

	public static implicit operator Secret(PseudoRandomKey pseudoRandomKey)
	{
		return new Secret(pseudoRandomKey.KeyBytes);
	}

	public static implicit operator Secret(DerivedKey outputKeyingMaterial)
	{
		return new Secret(outputKeyingMaterial.Key);
	}

	public override string ToString()
	{
		return string.Format("Value: {0}", this.bytes);
	}
}

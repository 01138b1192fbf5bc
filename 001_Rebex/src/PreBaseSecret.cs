/// <summary>
/// Pairs a Secret with the hash output size it was checked against, so a constructed value shows
/// that its byte count equals that size. The constructor requires an initialized secret and throws
/// ArgumentException on a length mismatch: with a 32-byte hash, only a 32-byte secret passes. It
/// then requires the size to hold a value and sets isValidated last. A default instance skips the
/// constructor, so isValidated stays false and EnsureValid and both implicit conversions throw.
/// Equality and hashing ignore that flag. CreateZeroed sends a new zero-filled buffer of the given
/// length through these same checks.
/// </summary>
internal struct PreBaseSecret : System.IEquatable<PreBaseSecret>
{
	[Rebex.Utils.ReadOnlyField]
	private Secret secret;

	[Rebex.Utils.ReadOnlyField]
	private NonNegativeValue hashSize;

	[Rebex.Utils.ReadOnlyField]
	private bool isValidated;

	public PreBaseSecret(Secret secret, NonNegativeValue hashHashSizeInBytes)
	{
		// secret must have been validated before this call
		secret.EnsureInitialized();
		if (secret.Bytes.Count != (int)hashHashSizeInBytes)
			throw new System.ArgumentException("secret");
		hashHashSizeInBytes.EnsureHasValue();

		this.secret = secret;
		this.hashSize = hashHashSizeInBytes;
		this.isValidated = true;
	}

	public bool IsValidated
	{
		get { return this.isValidated; }
	}

	public void EnsureValid()
	{
		if (!this.IsValidated)
		{
			TlsThrowHelper.ThrowInvalidState<PreBaseSecret>();
		}
	}

	public ByteSegment<byte> SecretBytes
	{
		get { return this.secret.Bytes; }
	}

	public NonNegativeValue HashSize
	{
		get { return this.hashSize; }
	}

	public bool Equals(PreBaseSecret other)
	{
		return this.secret.Equals(other.secret) &&
		       this.hashSize.Equals(other.hashSize);
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj)) return false;
		return obj is PreBaseSecret && Equals((PreBaseSecret)obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			return (this.secret.GetHashCode() * 397) ^
			       this.hashSize.GetHashCode();
		}
	}

	public override string ToString()
	{
		return string.Format("PreBaseSecret: HashHashSizeInBytes: {0}, Secret: {1}", this.hashSize, this.secret);
	}

	public static implicit operator Secret(PreBaseSecret preBaseSecret)
	{
		preBaseSecret.EnsureValid();
		return preBaseSecret.secret;
	}

	public static implicit operator ByteSegment<byte>(PreBaseSecret preBaseSecret)
	{
		preBaseSecret.EnsureValid();
		return preBaseSecret.SecretBytes;
	}

	public static PreBaseSecret CreateZeroed(NonNegativeValue hashHashSizeInBytes)
	{
		Secret secret =
			new Secret(
				new ByteSegment<byte>(new byte[(int)hashHashSizeInBytes]));
		return new PreBaseSecret(secret, hashHashSizeInBytes);
	}
}

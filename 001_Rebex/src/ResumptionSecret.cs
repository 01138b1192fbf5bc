/// <summary>
/// Binds a Secret to the hash size it must match. The constructor first requires an initialized
/// secret and a size that has a value. It stores both fields, then throws ArgumentException if the
/// byte count differs from the size: a 48-byte secret fails against a size of 32. Only after that
/// check does it set isValidated. An instance made with default never runs this constructor, so
/// EnsureValid and the implicit conversions to Secret and ByteSegment throw on it. Equals and
/// GetHashCode combine the secret and the size and leave the validation flag out.
/// </summary>
internal struct ResumptionSecret : System.IEquatable<ResumptionSecret>
{
	[Rebex.Utils.ReadOnlyField]
	private Secret secret;

	[Rebex.Utils.ReadOnlyField]
	private NonNegativeValue hashSize;

	[Rebex.Utils.ReadOnlyField]
	private bool isValidated;

	public ResumptionSecret(Secret secret, NonNegativeValue hashHashSizeInBytes)
	{
		// secret must have been validated before this call
		secret.EnsureInitialized();
		hashHashSizeInBytes.EnsureHasValue();

		this.secret = secret;
		this.hashSize = hashHashSizeInBytes;
		if (secret.Bytes.Count != (int)hashHashSizeInBytes)
			throw new System.ArgumentException("secret");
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
			TlsThrowHelper.ThrowInvalidState<ResumptionSecret>();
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

	public bool Equals(ResumptionSecret other)
	{
		return this.secret.Equals(other.secret) &&
		       this.hashSize.Equals(other.hashSize);
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj)) return false;
		return obj is ResumptionSecret && Equals((ResumptionSecret)obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			return (this.secret.GetHashCode() * 397) ^ this.hashSize.GetHashCode();
		}
	}

	public override string ToString()
	{
		return string.Format("ResumptionSecret: HashHashSizeInBytes: {0}, Secret: {1}", this.hashSize, this.secret);
	}

	public static implicit operator Secret(ResumptionSecret resumptionSecret)
	{
		resumptionSecret.EnsureValid();
		return resumptionSecret.secret;
	}

	public static implicit operator ByteSegment<byte>(ResumptionSecret resumptionSecret)
	{
		resumptionSecret.EnsureValid();
		return resumptionSecret.SecretBytes;
	}
}

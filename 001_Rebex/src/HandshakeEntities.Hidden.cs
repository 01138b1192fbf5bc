using System;
using Rebex.Utils;

internal struct InitializationVector : IEquatable<InitializationVector>
{
	[ReadOnlyField]
	private ByteSegment<byte> ivValue;

	[ReadOnlyField]
	private readonly PositiveSize ivAlgorithm;

	[ReadOnlyField]
	private bool partialKey;

	public InitializationVector(ByteSegment<byte> ivValue, PositiveSize ivAlgorithm)
	{
		if (ivValue.Count != ivAlgorithm.SizeInBytes)
			throw new ArgumentException("ivValue");

		this.ivValue = ivValue;
		this.ivAlgorithm = ivAlgorithm;
		partialKey = true;
	}

	public bool IsInitialized
	{
		get { return partialKey; }
	}

	public ByteSegment<byte> IvBytes
	{
		get { return ivValue; }
	}

	public PositiveSize IvInfo
	{
		get { return ivAlgorithm; }
	}

	public void ThrowIfNotInitialized()
	{
		if (!IsInitialized)
			TlsThrowHelper.ThrowInvalidState<InitializationVector>();
	}

	public static implicit operator ByteSegment<byte>(InitializationVector iv)
	{
		iv.ThrowIfNotInitialized();
		return iv.IvBytes;
	}

	public bool Equals(InitializationVector other)
	{
		return ivValue.Equals(other.ivValue) && ivAlgorithm.Equals(other.ivAlgorithm);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;
		return obj is InitializationVector && Equals((InitializationVector)obj);
	}

	public override int GetHashCode()
	{
		return (ivValue.GetHashCode() * 397) ^ ivAlgorithm.GetHashCode();
	}
}

/// <summary>
/// Tls keyblock partial key.
/// It contains only the pure key data.
/// </summary>
internal struct EncryptionKey : IEquatable<EncryptionKey>
{
	[ReadOnlyField]
	private ByteSegment<byte> key;

	[ReadOnlyField]
	private readonly DhKeySize keyAlgorithm;

	[ReadOnlyField]
	private bool partialKey;

	/// <summary>
	/// Constructor for new instances.
	/// </summary>
	public EncryptionKey(ByteSegment<byte> key, DhKeySize keyAlgorithm)
	{
		if (key.Count != keyAlgorithm.KeySizeInBytes)
			throw new ArgumentException("key");

		this.key = key;
		this.keyAlgorithm = keyAlgorithm;
		partialKey = true;
	}

	/// <summary>
	/// Whether this instance was created by its constructor.
	/// </summary>
	public bool IsInitialized
	{
		get { return partialKey; }
	}

	/// <summary>
	/// Key value. Length is determined by algorithm. 
	/// </summary>
	public ByteSegment<byte> KeyBytes
	{
		get { return key; }
	}

	/// <summary>
	/// Key size description the key value was checked against.
	/// </summary>
	public DhKeySize KeyInfo
	{
		get { return keyAlgorithm; }
	}

	/// <summary>
	/// Sanity check, this member has to be used first by each method to verify that this reference
	/// was correctly initialized.
	/// </summary>
	public void ThrowIfNotInitialized()
	{
		if (!IsInitialized)
			TlsThrowHelper.ThrowInvalidState<EncryptionKey>();
	}

	public static implicit operator ByteSegment<byte>(EncryptionKey key)
	{
		key.ThrowIfNotInitialized();
		return key.KeyBytes;
	}

	public bool Equals(EncryptionKey other)
	{
		return key.Equals(other.key) && keyAlgorithm.Equals(other.keyAlgorithm);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;
		return obj is EncryptionKey && Equals((EncryptionKey)obj);
	}

	public override int GetHashCode()
	{
		return (key.GetHashCode() * 397) ^ keyAlgorithm.GetHashCode();
	}
}

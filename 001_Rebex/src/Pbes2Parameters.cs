/*
 * Holds PBES2 settings as a sequence of two algorithm identifiers, key derivation first and
 * encryption second. On decode, a fresh AlgorithmIdentifier is created for child 0 and child 1 and
 * returned for the parser to fill. Finish throws if either child was absent. Encode writes them
 * back in the same order.
 */
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;
using System.Security.Cryptography;

internal class Pbes2Parameters : IAsn1Node
{
	/// <summary>
	/// Null until set by the constructor or by decoding child 0; Finish relies on null to detect a
	/// missing child.
	/// </summary>
	private AlgorithmIdentifier keyDerivationAlgorithm;

	private AlgorithmIdentifier encryptionAlgorithm;

	public AlgorithmIdentifier KeyDerivationAlgorithm
	{
		get
		{
			return this.keyDerivationAlgorithm;
		}
	}

	public AlgorithmIdentifier EncryptionAlgorithm
	{
		get
		{
			return this.encryptionAlgorithm;
		}
	}

	public Pbes2Parameters()
	{
	}

	public Pbes2Parameters(AlgorithmIdentifier keyDerivationAlgorithm, AlgorithmIdentifier encryptionAlgorithm)
	{
		this.keyDerivationAlgorithm = keyDerivationAlgorithm;
		this.encryptionAlgorithm = encryptionAlgorithm;
	}

	void IAsn1Node.Decode(Asn1Type type, bool constructed, int length)
	{
		Asn1Codec.CheckType(Asn1Type.Sequence, type, constructed);
	}

	IAsn1Node IAsn1Node.GetChildNode(Asn1Type type, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				// A new instance on each decode replaces any value passed to the constructor, so
				// the object holds only what was parsed.
				this.keyDerivationAlgorithm = new AlgorithmIdentifier();
				return this.keyDerivationAlgorithm;
			case 1:
				this.encryptionAlgorithm = new AlgorithmIdentifier();
				return this.encryptionAlgorithm;
			default:
				return null;
		}
	}

	void IAsn1Node.AppendData(byte[] buffer, int offset, int count)
	{
	}

	void IAsn1Node.Finish()
	{
		if (this.keyDerivationAlgorithm == null)
		{
			throw new CryptographicException("Key derivation algorithm not found in PBES2Parameters.");
		}
		if (this.encryptionAlgorithm == null)
		{
			throw new CryptographicException("Key encryption algorithm not found in PBES2Parameters.");
		}
	}

	void IAsn1Node.Encode(Asn1Writer writer)
	{
		IAsn1Node[] nodes = new IAsn1Node[2];
		// Order must match the indices used in GetChildNode, or a round trip would swap the two
		// algorithms.
		nodes[0] = this.keyDerivationAlgorithm;
		nodes[1] = this.encryptionAlgorithm;
		writer.WriteSequence(nodes);
	}
}

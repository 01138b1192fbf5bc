/*
 * Holds password-based encryption settings as a two-element sequence of salt then iteration count.
 * When decoding, GetChildNode hands child 0 to the salt node and child 1 to the iteration-count
 * node. Finish rejects input that had no second child. Encode writes the same two nodes back in
 * that order.
 */
using Rebex.Security.Cryptography.Asn1;
using System.Security.Cryptography;

internal class PbeParameters : IAsn1Node
{
	private readonly KeyIdentifierNode salt = new KeyIdentifierNode();

	private readonly SerialNumberNode iterationCount = new SerialNumberNode();

	/// <summary>
	/// Set only when a second child appears, and checked in Finish.
	/// </summary>
	private bool hasIterationCount;

	public byte[] GetSalt()
	{
		// Returns a cloned array, so callers cannot alter the stored salt.
		return (byte[])this.salt.Content.Clone();
	}

	public int IterationCount
	{
		get
		{
			return this.iterationCount.ToInt32();
		}
	}

	public PbeParameters()
	{
	}

	public PbeParameters(byte[] salt, int iterationCount)
	{
		this.salt = new KeyIdentifierNode(salt);
		this.iterationCount = new SerialNumberNode(iterationCount);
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
				return this.salt;
			case 1:
				this.hasIterationCount = true;
				return this.iterationCount;
			// Children past the second are not parsed into any node.
			default:
				return null;
		}
	}

	void IAsn1Node.AppendData(byte[] buffer, int offset, int count)
	{
	}

	void IAsn1Node.Finish()
	{
		if (!this.hasIterationCount)
		{
			throw new CryptographicException("Invalid PBEParameter.");
		}
	}

	void IAsn1Node.Encode(Asn1Writer writer)
	{
		IAsn1Node[] nodes = new IAsn1Node[2];
		nodes[0] = this.salt;
		nodes[1] = this.iterationCount;
		writer.WriteSequence(nodes);
	}
}

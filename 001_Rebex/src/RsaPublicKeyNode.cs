/*
 * Converts an RSA public key between RSAParameters and a sequence of modulus then exponent.
 * Decoding feeds child 0 to the modulus node and child 1 to the exponent node. Finish fails when
 * the exponent is missing. ToRsaParameters turns the decoded contents back into RSAParameters, and
 * WriteTo writes both nodes in the same order.
 */
using Rebex.Security.Cryptography.Asn1;
using System.Security.Cryptography;

internal class RsaPublicKeyNode : IAsn1Node
{
	private readonly SerialNumberNode modulus = new SerialNumberNode();

	private readonly SerialNumberNode exponent = new SerialNumberNode();

	private bool hasExponent;

	public RsaPublicKeyNode()
	{
	}

	public RsaPublicKeyNode(RSAParameters parameters)
	{
		// Only Modulus and Exponent are taken; the private fields of the parameters are ignored.
		this.modulus = new SerialNumberNode(parameters.Modulus, false);
		this.exponent = new SerialNumberNode(parameters.Exponent, false);
	}

	public RSAParameters ToRsaParameters()
	{
		// All other fields stay null in this default struct, so the result describes a public key
		// only.
		RSAParameters result = default(RSAParameters);
		result.Modulus = SerialNumberNode.EncodeBytes(this.modulus.Content);
		result.Exponent = SerialNumberNode.EncodeBytes(this.exponent.Content);
		return result;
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
				return this.modulus;
			case 1:
				this.hasExponent = true;
				return this.exponent;
			default:
				return null;
		}
	}

	void IAsn1Node.AppendData(byte[] buffer, int offset, int count)
	{
	}

	void IAsn1Node.Finish()
	{
		if (!this.hasExponent)
		{
			throw new CryptographicException("Invalid RsaPublicKey.");
		}
	}

	void IAsn1Node.Encode(Asn1Writer writer)
	{
		WriteTo(writer);
	}

	public void WriteTo(Asn1Writer writer)
	{
		IAsn1Node[] nodes = new IAsn1Node[2];
		nodes[0] = this.modulus;
		nodes[1] = this.exponent;
		writer.WriteSequence(nodes);
	}
}

/*
 * Classifies encoded key data by parsing only its outer sequence. Asn1Codec.Parse calls Decode for
 * the outer element, which must be a constructed sequence. It then calls GetChildNode once per
 * top-level child, which records the child count and the first four child types. GetChildNode
 * returns null, so nested content is never descended into. TryDetectFormat then decides the format
 * and algorithm from that shape alone.
 */
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class PrivateKeyFormatDetector : IAsn1Node
{
	/// <summary>
	/// Types of children 0 to 3; any later children only raise childCount.
	/// </summary>
	private Asn1Type[] childTypes = new Asn1Type [4];

	private int childCount;

	public static bool TryDetectFormat(byte[] data, int length, out PrivateKeyInfo.KeyFormat format, out KeyAlgorithm algorithm, out string info)
	{
		PrivateKeyFormatDetector detector = new PrivateKeyFormatDetector();
		Asn1Codec.Parse(detector, data, 0, length);

		info = null;
		algorithm = KeyAlgorithm.Unsupported;
		format = PrivateKeyInfo.KeyFormat.PublicKey;

		// First child is not an integer: there must be exactly two children. An octet string
		// second means encrypted PKCS#8, and a bit string second means a public key.
		if (detector.childTypes[0] != Asn1Type.Integer)
		{
			if (detector.childCount != 2)
			{
				return false;
			}
			if (detector.childTypes[1] == Asn1Type.OctetString)
			{
				format = PrivateKeyInfo.KeyFormat.EncryptedPkcs8;
				algorithm = KeyAlgorithm.Unsupported;
				return true;
			}
			if (detector.childTypes[1] != Asn1Type.BitString)
			{
				return false;
			}
			format = PrivateKeyInfo.KeyFormat.PublicKey;
			algorithm = KeyAlgorithm.Unsupported;
			return true;
		}

		if (detector.childCount < 3)
		{
			return false;
		}

		// Three leading integers mean a raw key. Six children gives DSA, nine or more gives RSA,
		// and seven or eight fail.
		if (detector.childTypes[1] == Asn1Type.Integer)
		{
			if (detector.childTypes[2] != Asn1Type.Integer)
			{
				return false;
			}
			info = "";
			format = PrivateKeyInfo.KeyFormat.Raw;
			if (detector.childCount == 6)
			{
				algorithm = KeyAlgorithm.DSA;
				return true;
			}
			if (detector.childCount < 9)
			{
				return false;
			}
			algorithm = KeyAlgorithm.RSA;
			return true;
		}

		// Integer, then a non-integer, then an octet string is read as PKCS#8, for example a
		// three-child sequence of integer, sequence, octet string.
		if (detector.childTypes[2] != Asn1Type.OctetString)
		{
			return false;
		}
		format = PrivateKeyInfo.KeyFormat.Pkcs8;
		algorithm = KeyAlgorithm.Unsupported;
		return true;
	}

	void IAsn1Node.Decode(Asn1Type type, bool constructed, int length)
	{
		Asn1Codec.CheckType(Asn1Type.Sequence, type, constructed);
	}

	IAsn1Node IAsn1Node.GetChildNode(Asn1Type type, bool constructed, int index)
	{
		// The count follows the last index seen, so it equals the number of children when indices
		// arrive in order.
		this.childCount = index + 1;
		if (index < 4)
		{
			childTypes[index] = type;
		}
		return null;
	}

	void IAsn1Node.AppendData(byte[] buffer, int offset, int count)
	{
	}

	void IAsn1Node.Finish()
	{
	}

	void IAsn1Node.Encode(Asn1Writer writer)
	{
		WriteTo(writer);
	}

	public void WriteTo(Asn1Writer writer)
	{
	}
}

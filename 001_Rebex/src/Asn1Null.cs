/*
 * ASN.1 NULL node: it is created with the NULL tag and empty content, accepts only a NULL tag when
 * read, and prints as NULL.
 */
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// Represents a NULL ASN.1 node.
/// </summary>
internal class Asn1Null : Asn1PrimitiveNode
{
	/// <summary>
	/// Empty constructor for reading nodes.
	/// </summary>
	public Asn1Null() :
		base(Asn1Type.Null, new byte[0])
	{
	}

	/// <summary>
	/// Initializes the node.
	/// </summary>
	/// <param name="type">Actual ASN.1 type.</param>
	/// <param name="isConstructed">Indication whether the node is a constructed node.</param>
	/// <param name="depth">The depth of the node in the ASN.1 tree.</param>
	public override void Decode(Asn1Type type, bool isConstructed, int depth)
	{
		// The tag is checked before the base call resets the node.
		Asn1Codec.CheckType(Asn1Type.Null, type, isConstructed);
		base.Decode(type, isConstructed, depth);
	}

	/// <summary>
	/// Returns string that represents ASN.1 NULL.
	/// </summary>
	/// <returns>"NULL" string.</returns>
	public override string ToString()
	{
		return "NULL";
	}
}

/*
 * Collects a SET of attribute entries: for each child element, yues appends a new empty
 * AttributeEntry and returns it to be filled.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class AttributeSet : CryptographicCollection<AttributeEntry>, IAsn1Node
{
	// Methods
	internal AttributeSet()
		: base(Asn1Type.Set)
	{
	}

	IAsn1Node IAsn1Node.yues(Asn1Type type, bool tagged,
int tagNumber)
	{
		AttributeEntry signerInfo = new AttributeEntry();
		this.nolq.Add(signerInfo);
		return signerInfo;
	}
}

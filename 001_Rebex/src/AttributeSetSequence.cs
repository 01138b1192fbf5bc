/*
 * Collects a SEQUENCE of attribute sets: each child element gets a fresh AttributeSet, appended in
 * arrival order and returned so its entries get filled.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;
using Rebex.Security.Cryptography.Pkcs;

internal class AttributeSetSequence : CryptographicCollection<AttributeSet>, IAsn1Node
{
	// Methods
	internal AttributeSetSequence()
		: base(Asn1Type.Sequence)
	{
	}

	IAsn1Node IAsn1Node.yues(Asn1Type type, bool tagged,
int tagNumber)
	{
		AttributeSet signerInfoSet = new AttributeSet();
		this.nolq.Add(signerInfoSet);
		return signerInfoSet;
	}
}

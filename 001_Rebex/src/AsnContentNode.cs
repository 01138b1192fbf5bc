/// <summary>
/// Holds a content-type node and a content node that it reads and writes in that order, with the
/// content wrapped as TaggedContentNode with 0. When reading, yues returns the type node for tag 0,
/// and for tag 65536 it records that content was seen and picks the node that receives it; yueu
/// then throws if that tag never came.
/// </summary>
internal class AsnContentNode : Rebex.Security.Cryptography.Asn1.IAsn1Node {
	private readonly ContentTypeNode contentType;
	private Rebex.Security.Cryptography.Asn1.IAsn1Node content;
	private readonly bool skipContent;
	private readonly Rebex.Security.Cryptography.ObjectIdentifier expectedType;
	private bool contentFound;
	public Rebex.Security.Cryptography.ObjectIdentifier Identifier {
		get {
			return contentType.wqrt;
		}
	}
	/// <summary>
	/// Reading constructor: expectedType stays null, so yues accepts any type and then either skips
	/// or calls CreateDefaultContent.
	/// </summary>
	internal AsnContentNode(bool skip) {
		skipContent = skip;
		contentType = new ContentTypeNode();
	}
	/// <summary>
	/// The given node receives decoded content after the type check in yues, and yuev writes it.
	/// </summary>
	internal AsnContentNode(Rebex.Security.Cryptography.Asn1.IAsn1Node node, Rebex.Security.Cryptography.ObjectIdentifier type) {
		contentType = new ContentTypeNode(type);
		expectedType = type;
		content = node;
	}
	/// <summary>
	/// Returns null unless a subclass overrides it, so no content node is set.
	/// </summary>
	protected virtual Rebex.Security.Cryptography.Asn1.IAsn1Node CreateDefaultContent() {
		return null;
	}
	void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuer(Rebex.Security.Cryptography.Asn1.Asn1Type type, bool constructed, int length) {
		Asn1Codec.bhhg(Rebex.Security.Cryptography.Asn1.Asn1Type.Sequence, type, constructed);
	}
	Rebex.Security.Cryptography.Asn1.IAsn1Node Rebex.Security.Cryptography.Asn1.IAsn1Node.yues(Rebex.Security.Cryptography.Asn1.Asn1Type type, bool constructed, int tag) {
		switch(tag) {
		case 0:
			return contentType;
		case 65536:
			contentFound = true;
			if (expectedType == null) {
				if(skipContent) {
					// Returning null leaves the content unread.
					return null;
				}
				content = CreateDefaultContent();
			} else if(expectedType.Value != contentType.wqrt.Value) {
				throw new System.Security.Cryptography.CryptographicException("Unexpected content type.");
			}
			return new TaggedContentNode(content, 0);
		default:
			return null;
		}
	}
	void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuet(byte[] buffer, int offset, int count) {
	}
	void Rebex.Security.Cryptography.Asn1.IAsn1Node.yueu() {
		if (contentFound == false) {
			throw new System.Security.Cryptography.CryptographicException("Content was not found.");
		}
	}
	void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuev(Asn1Writer output) {
		Asn1Writer writer = output;
		Rebex.Security.Cryptography.Asn1.IAsn1Node[] nodes = new Rebex.Security.Cryptography.Asn1.IAsn1Node[2];
		nodes[0] = contentType;
		nodes[1] = new TaggedContentNode(content, 0);
		writer.nqws(nodes);
	}
}

/*
 * ASN.1 string node that decodes its content with the character set of its tag. Decode checks that
 * the tag is a string type and then picks the encoding. Finish turns the trimmed content into
 * text, which Text and ToString expose.
 */
using Rebex;
using System.Security.Cryptography;
using System.Text;
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// Represents ASN.1 string object.
/// </summary>
internal class Asn1String : Asn1PrimitiveNode
{
	/// <summary>
	/// Encoding of string.
	/// </summary>
	private Encoding encoding;

	/// <summary>
	/// Actual value of the string.
	/// </summary>
	private string value;

	/// <summary>
	/// Empty constructor for reading nodes.
	/// </summary>
	public Asn1String()
	{ }
	/// <summary>
	/// Base constructor of node.
	/// </summary>
	/// <param name="type">Type of the node.</param>
	/// <param name="data">Data of the node.</param>
	public Asn1String(Asn1Type type, byte[] data) :
		base(type, data)
	{ }

	/// <summary>
	/// Initializes node based on its resolved type.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="isConstructed"></param>
	/// <param name="depth"></param>
	/// <exception cref="CryptographicException">Encountered a node of wrong type.</exception>
	public override void Decode(Asn1Type type, bool isConstructed, int depth)
	{
		Asn1Codec.CheckType(Asn1Type.AnyString, type, isConstructed);
		base.Decode(type, isConstructed, depth);

		// UTF8String maps to UTF-8, BMPString to big-endian UTF-16, PrintableString and IA5String
		// to ASCII, and T61String to ISO-8859-1; any other string tag leaves encoding null.
		switch (type)
		{
			case Asn1Type.Utf8String:
				encoding = Encoding.UTF8;
				break;
			case Asn1Type.BmpString:
				encoding = Encoding.BigEndianUnicode;
				break;
			case Asn1Type.PrintableString:
			case Asn1Type.IA5String:
				encoding = EncodingTools.ASCII;
				break;
			case Asn1Type.T61String:
				encoding = EncodingTools.GetEncoding("iso-8859-1");
				break;
			default:
				// With no encoding, Finish sets no text, so for a fresh node Text stays null and
				// ToString returns an empty string.
				encoding = null;
				break;
		}
	}

	/// <summary>
	/// Resolves the value of the node.
	/// </summary>
	public override void Finish()
	{
		// The base Finish must trim Content first, otherwise the decoded text would include the
		// spare bytes of the growing buffer.
		base.Finish();
		if (encoding != null)
			value = encoding.GetString(Content, 0, Content.Length);
	}

	/// <summary>
	/// Gets the string that this node currently contains. The node must be initialized, since value is initial null here.
	/// </summary>
	/// <value>The actual strings.</value>
	public string Text
	{
		get { return value; }
	}

	/// <summary>
	/// Returns the string value, or an empty string if there is none.
	/// </summary>
	/// <returns>The string value.</returns>
	public override string ToString()
	{
		if (value != null)
			return value;
		return "";
	}

	/// <summary>
	/// Reads node from bytes.
	/// </summary>
	/// <param name="data">The node to read.</param>
	/// <returns>The node.</returns>
	public static Asn1String ReadStringFrom(byte[] data)
	{
		var result = new Asn1String();
		// data must not be null, since its Length is read before parsing.
		Asn1Codec.ReadBytes(result, data, 0, data.Length);
		return result;
	}
}

/*
 * Base for nodes of a DER-encoded ASN.1 tree. On reading, Decode receives each node's actual tag
 * and constructed flag. AppendData then receives its content bytes, possibly in several chunks,
 * and Finish closes the node. On writing, Encode and ContentLength describe the content. A
 * constructed tag makes Decode create a ConstructedChildGuard, which GetChildNode hands out as the
 * child, so every segment of a constructed-form value is appended to this same node and any deeper
 * nesting is refused. GetHeaderLength adds the tag and length bytes to ContentLength to give the
 * whole encoded size.
 */
using System;
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

/// <summary>
/// Defines basic capabilities required for a DER encoded ASN.1 data structure.
/// </summary>
internal abstract class Asn1Node : IAsn1Node
{
	/// <summary>
	/// Called during reading process to store data in internal structures for later commit.
	/// </summary>
	/// <param name="data">The data array.</param>
	/// <param name="start">The first byte within the data array.</param>
	/// <param name="length">The count of bytes to be processed.</param>
	public abstract void AppendData(byte[] data, int start, int length);

	/// <summary>
	/// Called when the construction of the tree is complete.
	/// </summary>
	public abstract void Finish();

	/// <summary>
	/// Writes the content of this node to the DER data container.
	/// </summary>
	/// <param name="der">The DER data container.</param>
	public abstract void Encode(Asn1Writer der);

	/// <summary>
	/// Gets the length of the ASN.1 encoded data to which this node will expand in a DER data container.
	/// </summary>
	/// <value>The length of the ASN.1 encoded data in DER data container.</value>
	public abstract int ContentLength { get; }

	/// <summary>
	/// The basic type of this node.
	/// </summary>
	private Asn1Type type;

	/// <summary>
	/// Data store for child constructed node.
	/// </summary>
	private ConstructedChildGuard constructedNode;

	/// <summary>
	/// Gets the basic type of this node.
	/// </summary>
	/// <value>The basic type of this node.</value>
	public Asn1Type Type
	{
		get { return type; }
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Asn1Node"/> class.
	/// </summary>
	/// <param name="type">The basic type of this node.</param>
	protected Asn1Node(Asn1Type type)
	{
		this.type = type;
	}

	/// <summary>
	/// Initializes a constructed node.
	/// </summary>
	/// <param name="actualType">Actual type of this node.</param>
	/// <param name="isConstructed">Indication whether the node is constructed.</param>
	/// <param name="depth">Depth of node in the tree.</param>
	public virtual void Decode(Asn1Type actualType, bool isConstructed, int depth)
	{
		// The type read from the input replaces the one given to the constructor, so a node
		// created with a generic type records the concrete tag it was decoded from.
		this.type = actualType;

		// Without a constructed tag no guard is created here, so for a node that has only seen
		// primitive tags GetChildNode returns null.
		if (isConstructed)
			constructedNode = new ConstructedChildGuard(this);
	}

	/// <summary>
	/// Defines a node as the child node of this node.
	/// Called for constructed nodes to define its children.
	/// </summary>
	/// <param name="actualType">Actual ASN type of the node.</param>
	/// <param name="isConstructed">Indicates whether the node is a constructed node.</param>
	/// <param name="depth">The depth of this node in the ASN tree.</param>
	/// <returns>The node that is to be the child of this node.</returns>
	public virtual IAsn1Node GetChildNode(Asn1Type actualType, bool isConstructed, int depth)
	{
		// Every child of a constructed node resolves to the same guard, so successive child
		// segments are appended in order to this node's content instead of forming separate nodes.
		return constructedNode;
	}

	/// <summary>
	/// Gets the length of the ASN.1 encoded data to which this node will expand in a packed DER data container.
	/// </summary>
	/// <returns>The length of the ASN.1 encoded data in packed DER data container.</returns>
	public int GetHeaderLength()
	{
		int len = ContentLength;
		// The result is one tag byte plus a DER length field plus the content. Contents below 128
		// bytes use the one-byte short form, and larger ones use a lead byte followed by one to
		// four length bytes. For example, 200 content bytes give 1 + 2 + 200 = 203, and 70000 give
		// 1 + 4 + 70000 = 70005.
		if (len < 128)
			return len + 2;
		else if (len < 256)
			return len + 3;
		else if (len < 65536)
			return len + 4;
		else if (len < 16777216)
			return len + 5;
		else
			return len + 6;
	}

	/// <summary>
	/// Glue object in order to expand an ASN.1 octet string to an ASN.1 structure.
	/// </summary>
	protected class ConstructedChildGuard : IAsn1Node
	{
		// glued node
		private readonly Asn1Node glued;

		/// <summary>
		/// Intentionally left blank - constructed node neither has nor must get a type.
		/// </summary>
		/// <param name="type">NOT USED.</param>
		/// <param name="isConstructed">NOT USED.</param>
		/// <param name="depth">NOT USED.</param>
		public void Decode(Asn1Type type, bool isConstructed, int depth)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConstructedChildGuard"/> class.
		/// </summary>
		/// <param name="glued">The glued node.</param>
		public ConstructedChildGuard(Asn1Node glued)
		{
			// The guard keeps no content of its own; everything it receives is forwarded to the
			// glued node, which owns the buffer.
			this.glued = glued;
		}

		/// <summary>
		/// Constructed node cannot have any child nodes.
		/// </summary>
		/// <param name="type">NOT USED.</param>
		/// <param name="isConstructed">NOT USED.</param>
		/// <param name="depth">NOT USED.</param>
		/// <returns>Throws CryptographicException.</returns>
		/// <exception cref="CryptographicException">This node cannot have child nodes.</exception>
		public IAsn1Node GetChildNode(Asn1Type type, bool isConstructed, int depth)
		{
			// Reached when a segment of a constructed primitive value is itself constructed, so
			// only one level of segmentation is accepted.
			throw new CryptographicException("Constructed node encountered within constructed primitive node.");
		}

		/// <summary>
		/// Called during reading process to store data in internal structures for later commit.
		/// </summary>
		/// <param name="data">The data array.</param>
		/// <param name="start">The first byte within the data array.</param>
		/// <param name="length">The count of bytes to be processed.</param>
		public void AppendData(byte[] data, int start, int length)
		{
			// Segment bytes go straight into the outer node's buffer, so they appear in the
			// content in the order they are read.
			glued.AppendData(data, start, length);
		}

		/// <summary>
		/// Called when the construction of the tree is complete.
		/// </summary>
		public void Finish()
		{ }

		/// <summary>
		/// Constructed node dos not have content - its children are in stream.
		/// </summary>
		/// <param name="der">NOT USED.</param>
		void IAsn1Node.Encode(Asn1Writer der)
		{ }
	}
}

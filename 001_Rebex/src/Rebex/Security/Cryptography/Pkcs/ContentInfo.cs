using System;
using System.ComponentModel;
using System.IO;
using Rebex.Security.Cryptography;

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Represents a PKCS#7 content info which defines a content type and encapsulates the data into
	/// a single byte sequence.
	/// </summary>
	public class ContentInfo
	{
		readonly ObjectIdentifier _contentType;
		readonly ContentData _content;
		byte[] _array;

		/// <summary>
		/// Creates a data content info object with the specified byte array as its content.
		/// </summary>
		/// <param name="content">A message content.</param>
		public ContentInfo(byte[] content)
			: this(new ObjectIdentifier("1.2.840.113549.1.7.1"), content)
		{
		}

		/// <summary>
		/// Creates a content info object with the specified content type and byte array as its content.
		/// </summary>
		/// <param name="contentType">An object identifier of the encapsulated content.</param>
		/// <param name="content">A message content.</param>
		/// <exception cref="System.ArgumentNullException">Either <paramref name="contentType"/> or
		/// <paramref name="content"/> is null.</exception>
		public ContentInfo(ObjectIdentifier contentType, byte[] content)
		{
			if (contentType == null)
				throw new ArgumentNullException("contentType");
			if (content == null)
				throw new ArgumentNullException("content");

			_contentType = contentType;
			_content = new ContentData(content);
		}

		internal ContentInfo(ObjectIdentifier contentType, ContentData content)
		{
			if (contentType == null)
				throw new ArgumentNullException("contentType");
			if (content == null)
				throw new ArgumentNullException("content");

			_contentType = contentType;
			_content = content;
		}

		internal ContentInfo(ContentSource stream)
		{
			_contentType = new ObjectIdentifier("1.2.840.113549.1.7.1");
			_content = new ContentData(stream);
		}

		internal ContentInfo()
		{
			_contentType = new ObjectIdentifier("1.2.840.113549.1.7.1");
			_content = new ContentData(new byte[0]);
		}

		/// <summary>
		/// Returns the type of the encapsulated content.
		/// </summary>
		/// <value>An object identifier of the encapsulated content.</value>
		public ObjectIdentifier ContentType
		{
			get { return _contentType; }
		}

		/// <summary>
		/// Returns the content of the message.
		/// </summary>
		/// <value>A message content.</value>
		[Browsable(false)]
		[Obsolete("This property has been deprecated. Please use ToArray() method instead.", false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] Content
		{
			get
			{
				if ((_array != null) == false)
				{
					_array = _content.rhjk();
				}
				return _array;
			}
		}

		/// <summary>
		/// Returns the content of the message.
		/// </summary>
		public byte[] ToArray()
		{
			return _content.rhjk();
		}

		/// <summary>
		/// Copies content data to the specified stream.
		/// </summary>
		public void CopyTo(System.IO.Stream output)
		{
			_content.rhjl(output);
		}

		internal IIndexedSequence<byte> GetContentBytes()
		{
			_array = null;
			return _content.rhjo();
		}

		internal ContentData DetachContent()
		{
			_array = null;
			return _content;
		}

		internal void ForEachChunk(Action<byte[], int> action)
		{
			_array = null;
			_content.rhjn(action);
		}

		internal Stream OpenContentStream()
		{
			_array = null;
			return _content.rhjp();
		}
	}
}

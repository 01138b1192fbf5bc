/*
 * Decodes and encodes an ASN.1 BIT STRING whose first content byte is the count of unused trailing
 * bits. The decoder calls Decode, then AppendData for each content chunk, then Finish. Primitive
 * content streams straight into writeStream. Constructed content goes through the nested
 * ConstructedBitStringNode, which returns as the only child, gathers its chunks and replays them
 * into the outer node when it finishes. Encode rebuilds the content by putting the unused-bits
 * byte in front of data.
 */
using System.IO;
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Asn1;

internal class SignatureValue : IAsn1Node
{
	private class ConstructedBitStringNode : IAsn1Node
	{
		private readonly SignatureValue node;

		private MemoryStream ms;

		public void Decode(Asn1Type nodeType, bool isPrimitive, int length)
		{
			// A constructed string is accepted only while the outer node still holds an
			// unused-bits value of 0.
			if (node.UnusedBits != 0)
			{
				throw new CryptographicException("Invalid constructed bit string.");
			}
			ms = new MemoryStream();
		}

		public ConstructedBitStringNode(SignatureValue node)
		{
			this.node = node;
		}

		public IAsn1Node GetChildNode(Asn1Type nodeType, bool isPrimitive, int length)
		{
			throw new CryptographicException("Constructed node encountered within constructed primitive node.");
		}

		public void AppendData(byte[] data, int offset, int count)
		{
			ms.Write(data, offset, count);
		}

		public void Finish()
		{
			if (ms.Length == 0L)
			{
				throw new CryptographicException("Invalid constructed bit string.");
			}
			// GetBuffer avoids a copy but may be longer than the data, so only ms.Length bytes are
			// passed on. The outer AppendData then strips the first byte again as the unused-bits
			// count.
			byte[] buffer = ms.GetBuffer();
			node.UnusedBits = buffer[0];
			node.AppendData(buffer, 0, (int)ms.Length);
			ms.Close();
		}

		void IAsn1Node.Encode(Asn1Writer encoder)
		{
		}
	}

	private byte[] data;

	private int unusedBits;

	private MemoryStream writeStream;

	private ConstructedBitStringNode innerNode;

	public byte[] Data => data;

	public int UnusedBits
	{
		get
		{
			return unusedBits;
		}
		set
		{
			unusedBits = value;
		}
	}

	public SignatureValue()
	{
	}

	public SignatureValue(byte[] data, int unusedBits)
	{
		this.data = data;
		this.unusedBits = unusedBits;
	}

	public virtual void Decode(Asn1Type nodeType, bool isPrimitive, int length)
	{
		writeStream = new MemoryStream();
		// For primitive input innerNode stays as it was, so GetChildNode has no new nested node to
		// hand out.
		if (!isPrimitive)
		{
			innerNode = new ConstructedBitStringNode(this);
		}
	}

	public virtual IAsn1Node GetChildNode(Asn1Type nodeType, bool isPrimitive, int length)
	{
		return innerNode;
	}

	public virtual void AppendData(byte[] buffer, int offset, int count)
	{
		// The first content byte is the unused-bits count and is kept out of data. For example,
		// content 03 A8 gives unusedBits 3 and data {A8}.
		if (count > 0 && writeStream.Length == 0L)
		{
			unusedBits = buffer[offset];
			offset++;
			count--;
		}
		writeStream.Write(buffer, offset, count);
	}

	public virtual void Finish()
	{
		// Releases the stream, so a new Decode call is needed before AppendData can run again.
		data = writeStream.ToArray();
		writeStream.Close();
		writeStream = null;
	}

	public int EncodedLength
	{
		get
		{
			// The content length is data plus the unused-bits byte. One tag byte and one length
			// byte are added, plus extra length bytes once the content passes 127 bytes. For
			// example, 200 data bytes give 201 + 3 = 204.
			int num = data.Length + 1;
			if (num < 128)
			{
				return num + 2;
			}
			if (num < 256)
			{
				return num + 3;
			}
			if (num < 65536)
			{
				return num + 4;
			}
			if (num < 16777216)
			{
				return num + 5;
			}
			return num + 6;
		}
	}

	protected virtual void WriteHeader(Asn1Writer encoder, byte realUnusedBits)
	{
	}

	void IAsn1Node.Encode(Asn1Writer encoder)
	{
		byte[] array = new byte[data.Length + 1];
		array[0] = (byte)unusedBits;
		data.CopyTo(array, 1);
		encoder.WritePrimitive(Asn1Type.BitString, array);
	}

	public byte[] Encode()
	{
		return Asn1Writer.Encode(this);
	}

	/// <summary>
	/// Combines the first two data bytes, with the second as the high byte. The mask clears the low
	/// unusedBits bits of the last byte when there are one or two bytes. For example, data {05, FF}
	/// with 3 unused bits gives mask F8 and result F805. With three or more bytes no mask is
	/// applied and only the first two bytes are used.
	/// </summary>
	public ushort GetBitValue()
	{
		if (data.Length == 0)
		{
			return 0;
		}
		byte b = byte.MaxValue;
		if (unusedBits > 0)
		{
			b = (byte)(b << unusedBits);
		}
		if (data.Length == 1)
		{
			return (ushort)(data[0] & b);
		}
		if (data.Length == 2)
		{
			return (ushort)(((data[1] & b) << 8) + data[0]);
		}
		return (ushort)((data[1] << 8) + data[0]);
	}
}

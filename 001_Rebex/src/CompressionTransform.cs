/*
 * Turns outgoing SSH payloads into finished wire packets and turns incoming packet payloads back
 * into plain data. An encryptor first calls Compress, which places the payload at offset 5 of the
 * destination, either unchanged or deflated. Its own WriteHeader then writes the 4-byte length,
 * the padding-length byte and random padding. Last, it protects the packet with a sequence-number
 * MAC, encrypt-then-MAC or GCM. SequencedMacTransform owns the packet counter, and each new
 * transform continues it from the one passed as seq. Compression starts only after Reset, and the
 * 2-byte zlib header is written or skipped only on the first compressed packet.
 */
using Rebex.Net;
using Rebex.Security.Cryptography;
using System;
using System.Security.Cryptography;

/// <summary>
/// Packet transform base.
/// </summary>
internal abstract class PacketTransform {

	/// <summary>
	/// Packet sequence number.
	/// </summary>
	public abstract int SequenceNumber { get; }

	/// <summary>
	/// Decrypts data.
	/// </summary>
	/// <param name="source">Data to be decrypted.</param>
	/// <returns>Number of decrypted bytes.</returns>
	public abstract int Decrypt(byte[] source);

	/// <summary>
	/// Decrypts a segment of data.
	/// </summary>
	/// <param name="source">Data to be decrypted.</param>
	/// <returns>Number of decrypted bytes.</returns>
	public abstract int DecryptSegment(byte[] source);

	/// <summary>
	/// Decrypts data.
	/// </summary>
	/// <param name="source">Data to be decrypted.</param>
	/// <param name="destination">Decrypted data.</param>
	/// <returns>Decrypted data length.</returns>
	public abstract int DecryptTo(byte[] source, out byte[] destination);

	/// <summary>
	/// Encrypts data.
	/// </summary>
	/// <param name="source">Data to be encrypted.</param>
	/// <param name="sourceOffset">Data length.</param>
	/// <param name="destination">Encrypted packet.</param>
	/// <returns>Encrypted packet length.</returns>
	public abstract int Encrypt(byte[] source, int sourceOffset, byte[] destination);

	/// <summary>
	/// Length of the data appended after the packet.
	/// </summary>
	public abstract int TrailerLength { get; }

	/// <summary>
	/// Releases resources held by the transform.
	/// </summary>
	public virtual void ReleaseResources() { }

	/// <summary>
	/// Switches the transform to the mode used after successful authentication.
	/// </summary>
	public virtual void Reset() { }

}


/// <summary>
/// Packet transform with a sequence number and MAC calculation.
/// </summary>
internal abstract class SequencedMacTransform : PacketTransform {

	private int currentPacketNumber;
	/// <summary>
	/// Scratch buffer reused for the counter bytes on every MAC, so one instance must not compute
	/// two MACs at once.
	/// </summary>
	private readonly byte[] longNumber = new byte[4];

	private readonly IHashTransform hashTransform;

	public override int SequenceNumber {
		get { return currentPacketNumber; }
	}

	public SequencedMacTransform(PacketTransform seq, IHashTransform hashTransform) {
		// Starting from the previous transform's number keeps the counter unbroken when a new
		// transform replaces the old one.
		currentPacketNumber = seq.SequenceNumber;
		this.hashTransform = hashTransform;
	}

	/// <summary>
	/// Adds up the sequence number.
	/// </summary>
	protected void IncrementSequence() {
		// Used by transforms that never call ComputeMac, so SequenceNumber still advances once per
		// packet.
		++currentPacketNumber;
	}

	/// <summary>
	/// Adds up the sequence number and calculates MAC of data.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="count">Count.</param>
	/// <returns>MAC of data.</returns>
	protected byte[] ComputeMac(byte[] data, int offset, int count) {
		// The counter is advanced before it is hashed: a transform created with number 5 MACs its
		// first packet with 6 and then reports 6.
		++currentPacketNumber;
		ByteArrayHelper.WriteInt32(longNumber, 0, currentPacketNumber);
		hashTransform.Reset();
		hashTransform.Process(longNumber, 0, 4);
		hashTransform.Process(data, offset, count);
		return hashTransform.GetHash();
	}

	public override void ReleaseResources() {
		if (hashTransform != null) {
			hashTransform.Dispose();
		}
		base.ReleaseResources();
	}

}


/// <summary>
/// Compressing packet transform.
/// </summary>
internal abstract class CompressionTransform : SequencedMacTransform {

	private readonly DeflateCompressor deflater;
	private bool successful; // true if set to successful mode
	private bool zlibHeaderEmitted;  // true if zlib header has been emitted

	protected CompressionTransform(PacketTransform seq, IHashTransform hashTransform, DeflateCompressor deflater)
		: base(seq, hashTransform) {
		this.deflater = deflater;
	}

	public override int TrailerLength {
		get { return 0; }
	}

	/// <summary>
	/// Packets sent before this call are copied uncompressed; without a deflater this call changes
	/// nothing.
	/// </summary>
	public override void Reset() {
		if (deflater != null) {
			successful = true;
		}
	}

	public override int Decrypt(byte[] source) {
		throw new NotSupportedException();
	}

	public override int DecryptSegment(byte[] source) {
		throw new NotSupportedException();
	}

	public override int DecryptTo(byte[] source, out byte[] destination) {
		throw new NotSupportedException();
	}

	/// <summary>
	/// Writes the payload at destination offset 5, leaving room for the length field and the
	/// padding-length byte, and returns the payload length as written; sourceOffset holds the input
	/// length.
	/// </summary>
	protected int Compress(byte[] source, int sourceOffset, byte[] destination) {
		if (successful) {
			try {
				deflater.SetInput(source, 0, sourceOffset, CipherFlags.Read);
				if (zlibHeaderEmitted) {
					sourceOffset = deflater.Process(destination, 5, destination.Length - 5);
				}
				else {
					// if zlib header has not been emited yet, do it

					destination[5] = 120; // deflate, 32K window
					destination[6] = 156; // default compression

					// skip two bytes (zlibHeader)

					sourceOffset = deflater.Process(destination, 7, destination.Length - 7);
					// The header bytes count as payload, so 30 bytes of deflate output on the
					// first packet give 32.
					sourceOffset += 2;
					zlibHeaderEmitted = true;
				}

				// check the output

				if (deflater.State != HashKind.Finished) {
					// A state other than Finished is reported as a compressed block too long for
					// the space after the header.
					throw new SshException(ResultCode2.Success, "Error while compressing data.", new InvalidOperationException("Compressed block size too long."));
				}
			}
			catch (Exception e) {
				throw new SshException(ResultCode2.Success, "Error while compressing data.", e);
			}
		}
		else {
			Array.Copy(source, 0, destination, 5, sourceOffset);
		}
		return sourceOffset;
	}

}


/// <summary>
/// Block cipher packet encryptor.
/// </summary>
internal class BlockCipherEncryptor : CompressionTransform {

	private readonly ICryptoTransform transform;
	/// <summary>
	/// Block size for padding: the whole packet, length field included, becomes a multiple of it.
	/// </summary>
	private readonly int packetMinSize;
	private readonly int mac;

	public BlockCipherEncryptor(PacketTransform seq, IHashTransform hashTransform, DeflateCompressor deflater, ICryptoTransform transform, int packetMinSize, int mac)
		: base(seq, hashTransform, deflater) {
		this.transform = transform;
		this.packetMinSize = packetMinSize;
		this.mac = mac;
	}

	/// <summary>
	/// The MAC is computed over the plaintext packet, length field and padding included, before the
	/// packet is encrypted in place. The MAC itself follows the ciphertext unencrypted.
	/// </summary>
	public override int Encrypt(byte[] source, int sourceOffset, byte[] destination) {
		sourceOffset = Compress(source, sourceOffset, destination);

		// padding
		var encryptedLength = WriteHeader(destination, sourceOffset);

		// integrity
		var hashAlgorithmBytes = ComputeMac(destination, 0, encryptedLength);
		hashAlgorithmBytes.CopyTo(destination, encryptedLength);

		// encryption
		transform.TransformBlock(destination, 0, encryptedLength, destination, 0);

		return encryptedLength + mac;
	}

	private int WriteHeader(byte[] data, int dataLength) {
		// Rounds the payload, the 4 length bytes and the 1 padding-length byte up to a whole
		// block: with 20 bytes of payload and block size 16, (24 / 16 + 1) * 16 = 32, so padding
		// is 32 - 20 - 5 = 7.
		var length = ((dataLength + 5 - 1) / packetMinSize + 1) * packetMinSize;
		var paddingLength = length - dataLength - 5;

		// in case of a wrap around, the padding has to be increased
		if (paddingLength < 4) {
			// At least 4 bytes of padding are kept: 26 bytes of payload give 32 with padding 1, so
			// a block is added for 48 and 17.
			length += packetMinSize;
			paddingLength += packetMinSize;
		}

		// The length field leaves out its own 4 bytes, so the 32-byte example writes 28 = 20 + 7 +
		// 1.
		var encryptedLength = dataLength + paddingLength + 1;
		// 16777215 is the largest value that fits in 3 bytes; a longer packet is refused before
		// its header is written.
		if (encryptedLength > 16777215) {
			throw new SshException(ResultCode2.ProtocolError, string.Format("Attempt to send a packet that is too long - {0} bytes.", encryptedLength));
		}

		ByteArrayHelper.WriteInt32(data, 0, encryptedLength);
		data[4] = (byte)paddingLength;
		SecureRandom.FillRandom(data, dataLength + 5, paddingLength);
		return length;
	}

	public override void ReleaseResources() {
		transform.Dispose();
		base.ReleaseResources();
	}

}


/// <summary>
/// Decompressing packet transform.
/// </summary>
internal abstract class DecompressionTransform : SequencedMacTransform {

	private readonly Inflater inflater;
	private bool successful; // true if set to successful mode
	/// <summary>
	/// Reused across packets and handed to callers as outputData, so its contents are good only
	/// until the next Decompress call.
	/// </summary>
	private byte[] decompressedData;
	private bool zlibHeaderReceived; // true if zlib header has been received

	protected DecompressionTransform(PacketTransform seq, IHashTransform hashTransform, Inflater inflater)
		: base(seq, hashTransform) {
		this.inflater = inflater;
		decompressedData = new byte[0];
	}

	public override void Reset() {
		if (inflater != null) {
			successful = true;
		}
	}

	/// <summary>
	/// Reads dataLength payload bytes from offset 5 of inputData, after the length field and
	/// padding-length byte, and returns how many output bytes are valid.
	/// </summary>
	protected int Decompress(byte[] inputData, out byte[] outputData, int dataLength) {
		if (!successful) {
			if (decompressedData.Length < dataLength) {
				// The size rounds to a multiple of 4096 with at least 4096 spare bytes: 5000 bytes
				// give (5000 + 8191) & ~0xfff = 12288.
				decompressedData = new byte[((dataLength + 8191) & ~0xfff)];
			}
			Array.Copy(inputData, 5, decompressedData, 0, dataLength); // copy to the decompressed buffer
			outputData = decompressedData;
			return dataLength;
		}
		else {
			try {
				if (zlibHeaderReceived) {
					inflater.SetInput(inputData, 5, dataLength, CipherFlags.None);
				}
				else {
					// skip two bytes (zlibHeader)

					inflater.SetInput(inputData, 7, dataLength - 2, CipherFlags.None);
					zlibHeaderReceived = true;
				}

				int offset = 0;
				while (true) {
					// decompress into the buffer
					offset += inflater.Process(decompressedData, offset, decompressedData.Length - offset);
					if (inflater.State == HashKind.Finished) {
						// the buffer contains all received data

						outputData = decompressedData;
						return offset;
					}
					else if (offset == decompressedData.Length) {
						// no space left in the buffer -> increase

						byte[] table = decompressedData;
						// A full buffer grows by at least 4096 bytes and keeps what was already
						// inflated, and the loop resumes after those bytes.
						decompressedData = new byte[((offset + 8191) & ~0xfff)];
						Array.Copy(table, 0, decompressedData, 0, offset); // copy original data
					}
				}
			}
			catch (Exception e) {
				throw new SshException(ResultCode2.Code6, "Error while decompressing data.", e);
			}
		}
	}

	public override int Encrypt(byte[] source, int sourceOffset, byte[] destination) {
		throw new NotSupportedException();
	}

}


/// <summary>
/// Encrypt-then-MAC packet encryptor.
/// </summary>
internal class EncryptThenMacEncryptor : CompressionTransform {

	private readonly ICryptoTransform transform;
	private readonly int packetMinSize;
	private readonly int mac;

	public EncryptThenMacEncryptor(PacketTransform seq, IHashTransform hashTransform, DeflateCompressor deflater, ICryptoTransform transform, int packetMinSize, int mac)
		: base(seq, hashTransform, deflater) {
		this.transform = transform;
		this.packetMinSize = packetMinSize;
		this.mac = mac;
	}

	/// <summary>
	/// Compresses and encrypts a packet.
	/// </summary>
	/// <param name="source">Data to be sent.</param>
	/// <param name="sourceOffset">Data length.</param>
	/// <param name="destination">Encrypted packet.</param>
	public override int Encrypt(byte[] source, int sourceOffset, byte[] destination) {
		// In encrypt-then-MAC the length field stays plain: only bytes from offset 4 are
		// encrypted, and the MAC covers the length field plus the ciphertext.
		sourceOffset = Compress(source, sourceOffset, destination);

		// padding
		int encryptedLength = WriteHeader(destination, sourceOffset);

		// encryption
		transform.TransformBlock(destination, 4, encryptedLength, destination, 4);

		// integrity
		var hashAlgorithmBytes = ComputeMac(destination, 0, 4 + encryptedLength);
		hashAlgorithmBytes.CopyTo(destination, 4 + encryptedLength);

		return 4 + encryptedLength + mac;
	}

	private int WriteHeader(byte[] data, int dataLength) {
		// Only the padding-length byte, payload and padding are aligned, leaving the length field
		// out: 20 bytes of payload with block size 16 give 32 and padding 11, and 32 is also the
		// value written to the length field.
		var length = (dataLength / packetMinSize + 1) * packetMinSize;
		var paddingLength = length - dataLength - 1;

		// in case of a wrap around, the padding has to be increased
		if (paddingLength < 4) {
			// 29 bytes of payload would leave padding 2, so a block is added: 48 and 18.
			length += packetMinSize;
			paddingLength += packetMinSize;
		}

		var encryptedLength = dataLength + paddingLength + 1;
		if (encryptedLength > 16777215) {
			throw new SshException(ResultCode2.ProtocolError, string.Format("Attempt to send a packet that is too long - {0} bytes.", encryptedLength));
		}

		ByteArrayHelper.WriteInt32(data, 0, encryptedLength);
		data[4] = (byte)paddingLength;
		SecureRandom.FillRandom(data, dataLength + 5, paddingLength);
		return length;
	}

	public override void ReleaseResources() {
		transform.Dispose();
		base.ReleaseResources();
	}

}


/// <summary>
/// GCM packet encryptor.
/// </summary>
internal class GcmEncryptor : CompressionTransform {

	private readonly IGcmEncryptor transform;
	private readonly int packetMinSize;
	/// <summary>
	/// Bytes from index 4 on are overwritten with the packet counter before each packet; the first
	/// four stay as given.
	/// </summary>
	private readonly byte[] iv;
	private readonly byte[] aad;

	/// <summary>
	/// Invocation counter taken from IV bytes 4 to 11 and advanced per packet; it is separate from
	/// the inherited SequenceNumber and only feeds the IV.
	/// </summary>
	private long currentPacketNumber;

	public GcmEncryptor(PacketTransform seq, DeflateCompressor deflater, IGcmEncryptor transform, int packetMinSize, byte[] iv)
		: base(seq, null, deflater) {
		this.transform = transform;
		this.packetMinSize = packetMinSize;
		this.iv = iv;
		for (int i = 4; i < 12; i++) {
			currentPacketNumber = (currentPacketNumber << 8) | iv[i];
		}
		aad = new byte[4];
	}

	/// <summary>
	/// Compresses and encrypts a packet.
	/// </summary>
	/// <param name="source">Data to be sent.</param>
	/// <param name="sourceOffset">Data length.</param>
	/// <param name="destination">Encrypted packet.</param>
	public override int Encrypt(byte[] source, int sourceOffset, byte[] destination) {
		sourceOffset = Compress(source, sourceOffset, destination);

		// padding
		int encryptedLength = WriteHeader(destination, sourceOffset);

		// integrity
		ByteArrayHelper.WriteInt64(iv, 4, currentPacketNumber);
		// The IV takes the value from before the increment, so the first packet uses the initial
		// counter and the next uses one more.
		currentPacketNumber++;
		transform.SetIV(iv);
		// Copied only after WriteHeader has run, since it must hold this packet's length.
		Array.Copy(destination, 0, aad, 0, 4);
		transform.SetAuthData(aad);

		// encryption
		var count = ((IGcmTransform)transform).TransformFinalBlock(destination, 4, encryptedLength, destination, 4);
		// The 16-byte tag goes right after the ciphertext, which starts at offset 4.
		transform.CopyAuthTagTo(destination, 4 + count);

		// No MAC is computed here, so the shared sequence number has to be advanced explicitly.
		IncrementSequence();

		return count + 4 + 16;
	}

	private int WriteHeader(byte[] data, int dataLength) {
		var length = (dataLength / packetMinSize + 1) * packetMinSize;
		var paddingLength = length - dataLength - 1;

		// in case of a wrap around, the padding has to be increased
		if (paddingLength < 4) {
			length += packetMinSize;
			paddingLength += packetMinSize;
		}

		var encryptedLength = dataLength + paddingLength + 1;
		if (encryptedLength > 16777215) {
			throw new SshException(ResultCode2.ProtocolError, string.Format("Attempt to send a packet that is too long - {0} bytes.", encryptedLength));
		}

		ByteArrayHelper.WriteInt32(data, 0, encryptedLength);
		data[4] = (byte)paddingLength;
		SecureRandom.FillRandom(data, dataLength + 5, paddingLength);
		return length;
	}

	public override void ReleaseResources() {
		transform.Dispose();
		base.ReleaseResources();
	}

}

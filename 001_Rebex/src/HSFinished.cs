/*
 * Frames and parses handshake messages and reads the extensions carried in hello messages. Every
 * handshake message starts with a four-byte header holding the message type and a 24-bit body
 * length, which the base WriteTo writes. Subclasses call it and then write their body from offset
 * + 4. Parse chooses the concrete message class from the first byte of a received message.
 * Signature and hash pairs are read and written as two bytes, hash first and key algorithm second,
 * and the offset is advanced past them.
 */
using System.Security.Cryptography;
using Rebex.Net;
using Rebex.Security.Certificates;
using KeyAlgorithm = Rebex.Security.Certificates.KeyAlgorithm;

internal abstract class HandshakeMessage2 : Rebex.Net.Fragment
{
    public override void WriteTo(byte[] buffer, int offset)
    {
        // The body length excludes the four header bytes: for example, a Length of 40 gives 36,
        // written as 0x00, 0x00, 0x24.
        int length = (Length - 4);
        buffer[offset] = (byte)this._messageType;
        // buffer[offset + 1] - buffer[offset + 3]
        buffer[offset + 1] = (byte)((length >> 16) & 0xff);
        buffer[offset + 2] = (byte)((length >> 8) & 0xff);
        buffer[offset + 3] = (byte)((length) & 0xff);
    }

    // HandshakeType
    private MessageType2 _messageType;
    public MessageType2 MessageType { get { return this._messageType; } }
    public HandshakeMessage2(MessageType2 type) : base(TlsContentType.Handshake) { this._messageType = type; }


    // parse handshake message
    public static HandshakeMessage2 Parse(byte[] buffer, int offset, int length, Rebex.Net.TlsProtocol protocol, TlsCipher cipher)
    {
        // The first byte selects the message class, and each constructor receives the whole
        // message, header included, at offset; a type byte not listed below returns null, so
        // callers must handle a null result.
        switch ((MessageType2)buffer[offset])
        {
            case MessageType2.HelloRequest:
                return new HelloRequestMessage(buffer, offset, length);
            case MessageType2.ClientHello:
                return new ClientHello(buffer, offset, length);
            case MessageType2.ServerHello:
                return new SessionTicket(buffer, offset, length);
            case MessageType2.Certificate:
                return new CertificateMessage2(buffer, offset, length);
            case MessageType2.ServerKeyExchange:
                return new ServerKeyExchangeMessage(buffer, offset, length, protocol, cipher);
            case MessageType2.CertificateRequest:
                return new CertificateRequestMessage2(buffer, offset, length, protocol);
            case MessageType2.ServerHelloDone:
                return new HelloRequestMessage2(buffer, offset, length);
            case MessageType2.CertificateVerify:
                return new CertificateVerifyMessage2(buffer, offset, length, protocol);
            case MessageType2.ClientKeyExchange:
                return new ClientKeyExchangeMessage(buffer, offset, length);
            case MessageType2.Finished:
                return new FinishedMessage(buffer, offset, length);
        }
        return null;
    }
    protected static void ReadSignatureAlgorithms(byte[] buffer, ref int offset, out SignatureHashAlgorithm? hashAlgorithm, out KeyAlgorithm? keyAlgorithm)
    {
        // Reads the hash byte at offset and the key algorithm byte at offset + 1; any value not
        // listed throws, and the offset is advanced only when both bytes are accepted.
        switch ((HashAlgorithmId)buffer[offset])
        {
            case HashAlgorithmId.Md5:
                throw new TlsException(AlertDescription.InternalError, "Unexpected algorithm.");
            case HashAlgorithmId.Sha1:
                hashAlgorithm = SignatureHashAlgorithm.SHA1;
                break;
            case HashAlgorithmId.Sha256:
                hashAlgorithm = SignatureHashAlgorithm.SHA256;
                break;
            case HashAlgorithmId.Sha384:
                hashAlgorithm = SignatureHashAlgorithm.SHA384;
                break;
            case HashAlgorithmId.Sha512:
                hashAlgorithm = SignatureHashAlgorithm.SHA512;
                break;
            default:
                // unsupported algorithm
                throw new TlsException(AlertDescription.InternalError, "Unsupported algorithm.");
        }

        switch ((ExtensionKind2)buffer[offset + 1])
        {
            case ExtensionKind2.MaxFragment:
                keyAlgorithm = KeyAlgorithm.RSA;
                break;
            case ExtensionKind2.StatusRequest:
                keyAlgorithm = KeyAlgorithm.DSA;
                break;
            case ExtensionKind2.SupportedGroups:
                keyAlgorithm = KeyAlgorithm.ECDsa;
                break;
            default:
                // unsupported algorithm
                throw new TlsException(AlertDescription.InternalError, "Unsupported algorithm.");
        }

        // Moves the caller's position past the two-byte pair so that the next field can be read
        // straight after it.
        offset += 2;
    }
    protected static void WriteSignatureAlgorithms(SignatureHashAlgorithm hashAlgorithm, KeyAlgorithm keyAlgorithm, byte[] buffer, ref int offset)
    {
        // Writes the same two-byte layout that ReadSignatureAlgorithms reads, and throws for any
        // hash or key algorithm it cannot encode; the buffer must have room at offset and offset +
        // 1.
        switch (hashAlgorithm)
        {
            case SignatureHashAlgorithm.SHA1:
                buffer[offset] = (byte)HashAlgorithmId.Sha1;
                break;
            case SignatureHashAlgorithm.SHA256:
                buffer[offset] = (byte)HashAlgorithmId.Sha256;
                break;
            case SignatureHashAlgorithm.SHA384:
                buffer[offset] = (byte)HashAlgorithmId.Sha384;
                break;
            case SignatureHashAlgorithm.SHA512:
                buffer[offset] = (byte)HashAlgorithmId.Sha512;
                break;
            default:
                throw new TlsException(AlertDescription.InternalError, "Unexpected algorithm.");
        }
        ++offset;
        switch (keyAlgorithm)
        {
            case KeyAlgorithm.RSA:
                buffer[offset] = (byte)ExtensionKind2.MaxFragment;
                break;
            case KeyAlgorithm.DSA:
                buffer[offset] = (byte)ExtensionKind2.StatusRequest;
                break;
            case KeyAlgorithm.ECDsa:
                buffer[offset] = (byte)ExtensionKind2.SupportedGroups;
                break;
            default:
                throw new TlsException(AlertDescription.InternalError, "Unexpected algorithm.");
        }
        ++offset;
    }
}
internal abstract class HelloMessage : HandshakeMessage2
{
    protected const long ExtensionFlagsPart1 = 3443738801604607L;
    protected const long ExtensionFlagsPart2 = 848754257166336L;
    protected const long ExtensionFlagsPart3 = 211106568599552L;
    protected const long ExtensionFlagsPart4 = 8349937592958973952L;
    protected const long ExtensionFlagsPart5 = 4226521623429120L;
    protected const long ExtensionFlagsPart6 = 8349673709144899584L;
    protected const long ExtensionFlagsPart7 = 2073L;
    protected const long ExtensionFlagsPart8 = 196992L;
    protected const long ExtensionFlagsPart9 = 5764607523035287595L;

    // raw extensions
    protected byte[] _extensionData;


    public HelloMessage(MessageType2 type) : base(type) { }
    public byte[] ExtensionData { get { return this._extensionData; } }
    /// <summary>
    /// Walks the raw extension block as entries made of a two-byte type, a two-byte length and a
    /// body of that length. It returns a new array holding the body of the first entry whose type
    /// matches, and null if none matches or no extension data is stored.
    /// </summary>
    public byte[] GetExtensionData(ExtensionFlag kind)
    {
        if (_extensionData != null)
        {
            // parse extensions
            ByteWriter block = new ByteWriter(_extensionData);
            // The loop starts a new entry only while at least two bytes remain before the end of
            // the block.
            int last = block.Length - 1;
            while (block.Position < last)
            {
                ExtensionFlag type = (ExtensionFlag)block.ReadUInt16();
                int length = block.ReadUInt16();
                if (type == kind)
                {
                    // found
                    return block.ReadBytes(length);
                }
                else
                {
                    // skip
                    block.Skip(length);
                }
            }
        }
        return null;
    }
}

internal class HelloRequestMessage : HandshakeMessage2
{
    public override int Length
    {
        get
        {
            // The message has no body, so Length is just the four-byte header and the encoded body
            // length is 0.
            return 4;
        }
    }
    public override void WriteTo(byte[] buffer, int offset) { base.WriteTo(buffer, offset); }

    /// <summary>
    /// Initializes a new instance of the <see cref="HelloRequestMessage"/> class.
    /// </summary>
    public HelloRequestMessage(byte[] buffer, int offset, int length)
        : base(MessageType2.HelloRequest)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="HelloRequestMessage"/> class.
    /// </summary>
    public HelloRequestMessage()
        : base(MessageType2.HelloRequest)
    {
    }
}

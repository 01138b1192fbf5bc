/*
 * Parses a certificate message body: a one-byte-length request context, then a list with a
 * three-byte total length. Each entry in the list holds a three-byte data length, the data, and a
 * two-byte-length extension block. A running count of consumed bytes is checked against the list
 * length after each length is added, and any overrun throws DecodeErrorException.
 */
using System.Collections.Generic;

internal class CertificateDeserializer : MessageDeserializer<CertificateMessage>
{
    const string InvalidEntryLength = "Deserializer - invalid length of the certificate entry.";

    public CertificateDeserializer(ExtensionRules extensionMessagesRules)
        : base(extensionMessagesRules)
    {
    }

    protected override CertificateMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
    {
        var contextLength = reader.ReadByte();
        var requestContext = ReaderExtensions.ReadBytesOrEmpty(reader, contextLength);
        var listLength = (int) ReaderExtensions.ReadUInt24(reader);

        var read = 0;
        var entries = new List<CertificateEntry>();
        while (read < listLength)
        {
            // The three bytes of the data length field are counted before the field is read, so a
            // list too short to hold it fails at once.
            read += 3;
            if (read > listLength)
                throw new DecodeErrorException(InvalidEntryLength);

            var dataLength = ReaderExtensions.ReadUInt24(reader);
            read += (int) dataLength;
            if (read > listLength)
                throw new DecodeErrorException(InvalidEntryLength);

            var data = ReaderExtensions.ReadBytesOrEmpty(reader, (int) dataLength);
            read += 2;

            var extensionsLength = reader.ReadUInt16();
            read += extensionsLength;
            if (read > listLength)
                throw new DecodeErrorException(InvalidEntryLength);

            // Steps back over the extension length just read so that ReadExtensions reads it
            // itself. For example, an entry of 3 + 5 + 2 bytes with no extensions brings read to
            // exactly 10 and ends a 10-byte list.
            reader.Offset -= 2;
            var sequence = ReadExtensions(reader, header);

            var item = new CertificateEntry(CertificateEntryType.X509, ByteSegment<byte>.Empty, data, sequence);
            entries.Add(item);
        }

        return new CertificateMessage(header, requestContext, (ByteSegment<CertificateEntry>)entries.ToArray());
    }
}

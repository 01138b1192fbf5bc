/*
 * Writes a certificate message body: a one-byte context length and the context, a three-byte total
 * list length, then for each entry its three-byte data length, the data and its extension block.
 */
using System.Collections.Generic;

internal class CertificateSerializer : MessageSerializer<CertificateMessage>
{
    protected override void WriteBody(ByteWriter packetStream, CertificateMessage message)
    {
        var requestContext = message.RequestContext;
        packetStream.WriteByte((byte)requestContext.Count);

        ByteWriterExtensions.WriteBytes(packetStream, message.RequestContext);

        // The list length prefix comes before the entries in the output, so it is computed from
        // all entries by TotalEntryLength before any entry is written.
        ByteWriterExtensions.WriteUInt24(packetStream, (UInt24)CertificateEntryExtensions.TotalEntryLength((IEnumerable<CertificateEntry>)message.CertificateEntries));

        ArrayUtils.ForEach<CertificateEntry>(message.CertificateEntries, entry =>
        {
            var data = entry.GetEntryData();
            ByteWriterExtensions.WriteUInt24(packetStream, (UInt24)data.Count);
            ByteWriterExtensions.WriteBytes(packetStream, data);
            WriteExtensions(packetStream, entry.ExtensionList);
        });
    }
}

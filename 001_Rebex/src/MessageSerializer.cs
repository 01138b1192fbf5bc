/*
 * Serializes a handshake message whose runtime type is exactly L: first the four-byte header, then
 * the subclass body. WriteExtensions writes a two-byte total length from GetExtensionsLength and
 * then each extension through its own Write.
 */
using System;

internal abstract class MessageSerializer<L> : CipherSuite
    where L : HandshakeMessage
{
    public ByteSegment<byte> Serialize(HandshakeMessage obj)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");

        // The comparison is by exact type, so a subclass of L is rejected as well.
        if (obj.GetType() != typeof(L))
            throw new ArgumentException("obj");

        var packetStream = new ByteWriter();
        // The header length is written as stored in the header and is not recomputed from the body
        // written after it.
        WriteHeader(packetStream, obj.Header);

        var message = (L)obj;
        WriteBody(packetStream, message);

        return (ByteSegment<byte>)packetStream.ToArray();
    }

    protected virtual void WriteHeader(ByteWriter packetStream, HandshakeHeader header)
    {
        packetStream.WriteByte((byte)header.MessageType);
        ByteWriterExtensions.WriteUInt24(packetStream, header.Length);
    }

    protected virtual void WriteExtensions(ByteWriter packetStream, IExtensionCollection extensionsOwner)
    {
        if (packetStream == null)
            throw new ArgumentNullException("packetStream");

        if (extensionsOwner == null)
            throw new ArgumentNullException("extensionsOwner");

        var count = extensionsOwner.GetExtensionsLength();
        // The length is taken from the collection as a whole, before any extension is written.
        packetStream.WriteUInt16((ushort)count);
        ArrayUtils.ForEach<Extension>(extensionsOwner.Extensions, extension => extension.Write(packetStream));
    }

    protected abstract void WriteBody(ByteWriter packetStream, L message);
}

/*
 * Splits the raw extension block of a client greeting into typed extension objects, lazily, one
 * per entry.
 */
using System.Collections.Generic;

using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal static class ClientHelloExtensions
{
    public static IEnumerable<Extension> EnumerateExtensions(this ClientHello clientHello)
    {
        if (clientHello == null)
            throw new System.ArgumentNullException(nameof(clientHello));

        // The null check sits outside the iterator, so a null argument throws at the call rather
        // than at the first enumeration.
        return _EnumerateExtensions(clientHello);
    }

    private static IEnumerable<Extension> _EnumerateExtensions(ClientHello clientHello)
    {
        if (clientHello.ExtensionData != null && clientHello.ExtensionData.Length > 0)
        {
            ByteWriter reader = new ByteWriter(clientHello.ExtensionData);

            while (!ReaderExtensions.IsAtEnd(reader))
            {
                ExtensionType extensionType = (ExtensionType)reader.ReadUInt16();
                int position = reader.Position;
                ushort payloadLength = reader.ReadUInt16();

                // Each entry is a 2-byte type, a 2-byte length and the body; the slice starts at
                // the length field, so a type with a 5-byte body yields a 7-byte payload.
                ByteSegment<byte> payload = reader.GetSegment().Slice(position, payloadLength + 2);
                reader.Skip(payloadLength);

                yield return Extension.Create(extensionType, payload, ContentType.ClientHello);
            }
        }
    }
}

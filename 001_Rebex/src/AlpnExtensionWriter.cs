/*
 * Writes an ALPN extension, built for ClientHello from the given protocol names, into a packet
 * writer, and rejects a null writer.
 */
using System;

internal static class AlpnExtensionWriter {

    public static void WriteAlpnExtension(
            ByteWriter packetStream,
            ByteSegment<string> names
        ) {
        if (packetStream == null) {
            throw new ArgumentNullException(nameof(packetStream));
        }

        var ext = (Extension)new AlpnExtension(names, ContentType.ClientHello);
        ext.Write(packetStream);
    }
}

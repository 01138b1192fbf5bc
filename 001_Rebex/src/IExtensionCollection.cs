/*
 * Read-only view over a set of TLS extensions that can be queried by ExtensionType for the
 * matching items, a count, or simple presence.
 */
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal interface IExtensionCollection
{
	ByteSegment<Extension> Extensions { get; }

	IEnumerable<Extension> GetExtensions(ExtensionType type);

	int GetExtensionsLength();

	bool HasExtension(ExtensionType type);
}

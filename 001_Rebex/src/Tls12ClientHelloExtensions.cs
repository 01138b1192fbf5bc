using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

/// <summary>
/// Reads the extensions of a <see cref="Tls12ClientHello"/> as TLS 1.3 extension objects.
/// </summary>
internal static class Tls12ClientHelloExtensions
{
	/// <summary>
	/// Gets the extensions in the order of the message; each one's data is its two-byte length and body.
	/// </summary>
	public static IEnumerable<Extension> GetExtensions(Tls12ClientHello clientHello)
	{
		if (clientHello == null)
			throw new System.ArgumentNullException("clientHello");

		byte[] data = clientHello.ExtensionData;
		List<Extension> extensions = new List<Extension>();
		int position = 0;
		while (position < data.Length)
		{
			if (position + 4 > data.Length)
				throw new DecodeErrorException("Invalid length of the ClientHello extensions.");
			ExtensionType type = (ExtensionType)((data[position] << 8) | data[position + 1]);
			int length = (data[position + 2] << 8) | data[position + 3];
			if (position + 4 + length > data.Length)
				throw new DecodeErrorException("Invalid length of the ClientHello extensions.");

			byte[] extensionData = new byte[2 + length];
			System.Array.Copy(data, position + 2, extensionData, 0, extensionData.Length);
			extensions.Add(Extension.Create(type, (ByteSegment<byte>)extensionData, ContentType.ClientHello));
			position += 4 + length;
		}
		return extensions;
	}
}

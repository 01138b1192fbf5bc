/*
 * Ties an Extension to a struct value. That value is either captured at construction or produced
 * by running a parser over the extension each time GetValue is called.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal class TypedExtension<TExtension> : Extension where TExtension : struct
{
	private readonly Func<Extension, TExtension> valueGetter;

	public TypedExtension(
		ExtensionType extensionType,
		TExtension value,
		Action<ByteWriter> extensionWriteFunction,
		ContentType state,
		ushort byteLength)
		: base(extensionType, extensionWriteFunction, state, byteLength)
	{
		valueGetter = extension => value;
	}

	public TypedExtension(
		ExtensionType extensionType,
		TExtension value,
		Action<ByteWriter> extensionWriteFunction,
		ushort byteLength)
		: base(extensionType, extensionWriteFunction, byteLength)
	{
		valueGetter = extension => value;
	}

	public TypedExtension(
		ExtensionType extensionType,
		ByteSegment<byte> data,
		ContentType state,
		Func<Extension, TExtension> parser)
		: base(extensionType, data, state)
	{
		if (parser == null)
		{
			throw new ArgumentNullException("parser");
		}

		// Parsing is deferred, so decode errors surface from GetValue, and therefore from
		// Extension.As, not here.
		valueGetter = parser;
	}

	public TExtension GetValue()
	{
		return valueGetter.Invoke(this);
	}
}

using System;
using System.Collections.Concurrent;

internal partial class DispatchingDeserializer
{
	/// <summary>
	/// Creates a deserializer that reads the handshake header and hands the body to the handler
	/// registered for the message type.
	/// </summary>
	public DispatchingDeserializer(ConcurrentDictionary<ContentType, ContentTypeHandler> handlers, ExtensionRules rules)
		: base(rules)
	{
		if (handlers == null)
			throw new ArgumentNullException("handlers");
		this.handlers = handlers;
	}
}

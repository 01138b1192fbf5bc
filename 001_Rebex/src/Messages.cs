/*
 * Reads and writes the basic SSH transport messages as SshPacket types. Each binary constructor
 * wraps the buffer in an SshPacketReader and checks that the first byte is the expected message
 * number, throwing a protocol error otherwise. It then reads the fields in wire order. WriteBody
 * writes the same number and the same fields in the same order, so a type's reader and writer must
 * be changed together. The numbers are 1 disconnect, 2 ignore, 3 unimplemented, 4 debug, 5 service
 * request, 6 service accept and 7 extension info; debug messages are only ever read.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Rebex;
using Rebex.Net;

/// <summary>
/// Disconnect packet.
/// </summary>
internal class DisconnectMessage : SshPacket {
	/// <summary>
	/// Raw value from the wire or the caller; Reason maps it to ResultCode2.
	/// </summary>
	private uint reasonCode;
	private string description;
	private string language;

	/// <summary>
	/// Disconnection reason (RFC 4253).
	/// </summary>
	public ResultCode2 Reason {
		// Values 1 to 15 are cast straight onto ResultCode2, so those members must keep the
		// matching numbers; 0, 16 and above become Unknown.
		get { return (reasonCode < 1 || reasonCode > 15) ? ResultCode2.Unknown : (ResultCode2)(int)reasonCode; }
	}

	/// <summary>
	/// Disconnection message (human readable).
	/// </summary>
	public string Description {
		get { return description; }
	}

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data) {
		WriteByte(data, 1);
		// Fields follow the message number in wire order: reason, description, language tag.
		WriteUInt32(data, reasonCode);
		WriteString(data, description);
		WriteString(data, language);
	}

	/// <summary>
	/// Creates a new instance from parsed data.
	/// </summary>
	/// <param name="reasonCode">Code.</param>
	/// <param name="description">Description.</param>
	public DisconnectMessage(uint reasonCode, string description) {
		this.reasonCode = reasonCode;
		// Trailing periods are cut, so Connection closed... is sent as Connection closed;
		// description must not be null.
		this.description = description.TrimEnd('.');
		// This constructor always sends the language tag empty.
		language = "";
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public DisconnectMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		// A buffer holding any other message stops here with a protocol error, before any field is
		// read.
		if (code != 1) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		reasonCode = data.ReadUInt32();
		// Received descriptions are kept as sent, periods included.
		description = data.ReadString();
		// The language tag is read to complete the message but is not exposed.
		language = data.ReadString();
	}

}

/// <summary>
/// Ignore packet.
/// </summary>
internal class IgnoreMessage : SshPacket {
	private byte[] ignoredData;

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data) {
		WriteByte(data, 2);
		// A null array is written as a bare zero length, giving ignore data of no bytes.
		if (ignoredData != null) {
			WriteBinary(data, ignoredData, false);
		}
		else {
			WriteUInt32(data, 0);
		}
	}

	/// <summary>
	/// Creates a new instance from parsed data.
	/// </summary>
	/// <param name="ignoredData">Ignored data.</param>
	public IgnoreMessage(byte[] ignoredData) {
		// The array reference is stored, not copied, so later changes to it show up when the
		// message is written.
		this.ignoredData = ignoredData;
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public IgnoreMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		if (code != 2) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		ignoredData = data.ReadBinary();
	}

	/// <summary>
	/// Ignore packet with empty data.
	/// </summary>
	public static readonly IgnoreMessage Empty = new IgnoreMessage(new byte[0]);
}

/// <summary>
/// Debug packet.
/// </summary>
internal class DebugMessage : SshPacket {

	private bool alwaysDisplay;
	private string message;
	private string language;

	/// <summary>
	/// Debug message.
	/// </summary>
	public string Message {
		get { return message; }
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public DebugMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		if (code != 4) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		// All three fields are read in wire order to walk the message, though only Message is
		// exposed.
		alwaysDisplay = data.ReadBoolean();
		message = data.ReadString();
		language = data.ReadString();
	}
}

/// <summary>
/// Service accept packet.
/// </summary>
internal class ServiceAcceptMessage : SshPacket {

	private string service;

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data) {
		WriteByte(data, 6);
		WriteString(data, service);
	}

	/// <summary>
	/// Creates a new instance from parsed data.
	/// </summary>
	/// <param name="service">Service name.</param>
	public ServiceAcceptMessage(string service) {
		this.service = service;
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public ServiceAcceptMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		if (code != 6) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		// The accepted service name is the only field after the number.
		service = data.ReadString();
	}

}

/// <summary>
/// Service request packet.
/// </summary>
internal class ServiceRequestMessage : SshPacket {

	private string service;

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data) {
		WriteByte(data, 5);
		WriteString(data, service);
	}

	/// <summary>
	/// Creates a new instance from parsed data.
	/// </summary>
	/// <param name="service">Service name.</param>
	public ServiceRequestMessage(string service) {
		// The service name is written as a string after message number 5.
		this.service = service;
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public ServiceRequestMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		if (code != 5) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		service = data.ReadString();
	}

}

/// <summary>
/// Unimplemented packet.
/// </summary>
internal class UnimplementedMessage : SshPacket {

	/// <summary>
	/// Sequence number of the packet the peer did not handle, kept and sent as a signed 32-bit
	/// value.
	/// </summary>
	private int sequenceNumber;

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data) {
		// Message number 3 followed by the sequence number is the whole body.
		WriteByte(data, 3);
		WriteInt32(data, sequenceNumber);
	}

	/// <summary>
	/// Creates a new instance from parsed data.
	/// </summary>
	/// <param name="sequenceNumber">Packet sequence number.</param>
	public UnimplementedMessage(int sequenceNumber) {
		this.sequenceNumber = sequenceNumber;
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public UnimplementedMessage(byte[] binaryPacket, int offset, int length, Encoding enc) {
		SshPacketReader data = new SshPacketReader(binaryPacket, offset, length, enc);
		byte code = data.ReadByte();
		if (code != 3) {
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		}
		sequenceNumber = data.ReadInt32();
	}

}

/// <summary>
/// Extension info packet.
/// </summary>
internal class ExtensionInfoMessage : SshPacket
{

	/// <summary>
	/// Extension names mapped to their raw values, with names compared ordinally and ignoring case.
	/// </summary>
	private Dictionary<string, byte[]> extensions;

	/// <summary>
	/// Returns the value of the server-sig-algs extension, or null if not present.
	/// </summary>
	public string GetServerSignatureAlgorithms()
	{
		byte[] serverSigAlgsNameList;
		// The raw value is decoded as ASCII, which for server-sig-algs gives a comma-separated
		// name list; null means the peer did not send it.
		return extensions.TryGetValue("server-sig-algs", out serverSigAlgsNameList)
			? EncodingTools.ASCII.GetString(serverSigAlgsNameList)
			: null;
	}

	/// <summary>
	/// Writes data to a specified <see cref="SshPacketWriter"/>.
	/// </summary>
	/// <param name="data">The <see cref="SshPacketWriter"/>.</param>
	public override void WriteBody(SshPacketWriter data)
	{
		WriteByte(data, 7);
		// The count comes from the dictionary, so a name received twice is written once.
		WriteInt32(data, extensions.Count);
		// Entries are written in dictionary enumeration order, which need not match the order
		// received.
		foreach (var kvp in extensions)
		{
			WriteString(data, kvp.Key);
			// Values are written back as raw bytes, exactly as they were stored.
			WriteBinary(data, kvp.Value, false);
		}
	}

	/// <summary>
	/// Initializes a new instance from binary data.
	/// </summary>
	/// <param name="binaryPacket">Buffer containing packet data.</param>
	/// <param name="offset">Offset of the packet in the buffer.</param>
	/// <param name="length">Packet length.</param>
	/// <param name="enc">Text encoding.</param>
	public ExtensionInfoMessage(byte[] binaryPacket, int offset, int length, Encoding enc)
	{
		// Ignoring case lets the server-sig-algs lookup match a name in any casing.
		extensions = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		var data = new SshPacketReader(binaryPacket, offset, length, enc);
		var code = data.ReadByte();
		if (code != 7)
			throw new SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", code));
		// A count of zero or less reads no entries.
		var count = data.ReadInt32();
		while (count-- > 0)
		{
			var key = data.ReadString();
			// Values are kept as raw bytes, since their format depends on the extension.
			var value = data.ReadBinary();
			// The indexer lets a repeated name replace the earlier value, where Add would throw.
			extensions[key] = value;
		}
	}
}

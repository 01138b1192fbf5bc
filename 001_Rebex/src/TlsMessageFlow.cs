/*
 * Builds a reader that turns received record contents into handshake messages, carrying partial
 * data between records in a DeserializationResult. ReadFlightAsync calls ReadMessages, which joins
 * any leftover bytes to the new record. It then deserializes repeatedly, either from scratch or
 * continuing with an already parsed header, and collects each complete message. It stops when no
 * message results, when the data runs out, or after a ServerHello that negotiates TLS 1.2. If
 * nothing completed, one EmptyPseudoMessage is returned, with its length computed from the unread
 * bytes. Leftover bytes mark the record as fragmented.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal static class TlsMessageFlow
{
	private static Func<Tls13Error, bool> errorPredicate;

	private static Func<DeserializeRecordResult, bool> alertRecordPredicate;

	private static Func<bool> noMessagePredicate;

	private static Func<int> defaultLengthFactory;

	/// <summary>
	/// Deserializer and log are checked for null here, before any record is read.
	/// </summary>
	public static Func<DeserializeRecordResult, DeserializationResult<HandshakeMessage>, ISessionContext, Task<ChannelResult<DeserializationResult<HandshakeMessage>, Tls13Result<HandshakeMessage>>>> CreateReader(ContentTypeHandler deserializer, ILogSink log)
	{
		MessageFlowContext context = new MessageFlowContext();
		context.Deserializer = deserializer;
		context.Logger = log;
		if (context.Deserializer == null)
		{
			throw new ArgumentNullException("deserializer");
		}
		if (context.Logger == null)
		{
			throw new ArgumentNullException("log");
		}
		return context.ReadFlightAsync;
	}

	/// <summary>
	/// True for any error result; for a record, true only when RecordType is EndpointRole.Success
	/// and ContentType is Handshake. The session argument is not read.
	/// </summary>
	public static bool MatchesHandshake(Tls13Result<DeserializeRecordResult> result, ISessionContext session)
	{
		Func<Tls13Error, bool> obj = errorPredicate ?? IsError;
		Func<DeserializeRecordResult, bool> func = alertRecordPredicate ?? IsAlertRecord;
		return result.Match(obj, func);
	}

	private static FlowResult ReadMessages(ContentTypeHandler protocol, DeserializationResult<HandshakeMessage> previous, DeserializeRecordResult record, ISessionContext session, ILogSink log)
	{
		ReadState state = new ReadState();
		state.Protocol = protocol;
		state.Log = log;
		state.Records = new List<Tls13Result<HandshakeMessage>>();
		state.Current = previous;
		state.PendingData = CombineRemainingData(record, state.Current);
		state.IsAlertReceived = false;
		Func<HandshakeHeader, DeserializationResult<HandshakeMessage>> transformWith = state.TransformWith;
		Func<DeserializationResult<HandshakeMessage>> transform = state.Transform;
		Func<HandshakeMessage, bool> handleMessage = state.HandleMessage;
		Func<bool> noMessage = noMessagePredicate ?? ReturnFalse;
		// Each pass yields at most one message: with no carried state it deserializes PendingData
		// afresh, otherwise it continues with an already parsed header or starts over when there
		// is none.
		while (true)
		{
			if (state.Current == null)
			{
				state.Current = state.Protocol.Deserialize(state.PendingData);
			}
			else
			{
				state.Current = state.Current.Message.Match(transformWith, transform);
			}
			// A missing message means the bytes hold only part of one, so ReturnFalse ends the
			// loop.
			bool handled = state.Current.TypedMessage.Match(handleMessage, noMessage);
			// The unconsumed bytes become the input of the next pass.
			state.PendingData = state.Current.Body;
			if (!handled || state.PendingData.IsEmpty || state.IsAlertReceived)
			{
				break;
			}
		}
		// When no message completed, callers still receive exactly one result.
		if (state.Records.Count == 0)
		{
			int num = ComputePseudoMessageLength(state.Current);
			state.Records.Add((HandshakeMessage)new EmptyPseudoMessage(num));
		}
		else
		{
			// Reports one fewer than the number of messages read; three messages in one record add
			// 2, and a single message adds 0.
			session.Policy.AddPending(state.Records.Count - 1);
		}
		return new FlowResult(state.Records, state.Current);
	}

	private static void LogReceivedMessage(ILogSink log, HandshakeMessage message)
	{
		// At Debug level an Info entry with the message name is written in addition to the Debug
		// entry with the whole message.
		if (LogHelper.IsEnabled(log, Rebex.LogLevel.Debug))
		{
			LogHelper.Write(log, Rebex.LogLevel.Info, "TLS", "HandshakeMessage:{0} was received.", new object[] { message.GetMessageName() });
		}
		LogHelper.Write(log, Rebex.LogLevel.Debug, "TLS", "Received {0}.", new object[] { message });
	}

	private static int ComputePseudoMessageLength(DeserializationResult<HandshakeMessage> result)
	{
		LengthContext context = new LengthContext();
		context.Offset = result.Body.Count;
		Func<int> defaultLength = defaultLengthFactory ?? DefaultHeaderLength;
		// With a parsed header, the length is header.Length minus the bytes already held in Body,
		// otherwise 4; then 5 is added. For example, a header length of 100 with 30 bytes held
		// gives 70 + 5 = 75, and no header gives 4 + 5 = 9.
		return result.Message.Match<int>(context.ComputeOffset, defaultLength) + 5;
	}

	private static bool IsTls12ServerHello(HandshakeMessage message)
	{
		if (message.Header.MessageType != ContentType.ServerHello)
		{
			return false;
		}
		// The cast relies on the ServerHello type check above.
		ServerHelloMessage serverHello = (ServerHelloMessage)message;
		return serverHello.IsTls12Negotiated();
	}

	private static ByteSegment<byte> CombineRemainingData(DeserializeRecordResult record, DeserializationResult<HandshakeMessage> previous)
	{
		// With nothing carried over, the record content is returned without concatenation.
		if (previous == null || previous.Body.IsEmpty)
		{
			return record.ContentKey;
		}
		return ArrayHelper.Concat(previous.Body, record.ContentKey);
	}

	private static bool IsError(Tls13Error error)
	{
		return true;
	}

	private static bool IsAlertRecord(DeserializeRecordResult record)
	{
		if (record.RecordType == EndpointRole.Success)
		{
			return record.ContentType == ContentType2.Handshake;
		}
		return false;
	}

	private static bool ReturnFalse()
	{
		return false;
	}

	private static int DefaultHeaderLength()
	{
		return 4;
	}

	/// <summary>
	/// Pairs the messages read with the deserialization state that the next record continues from.
	/// </summary>
	private struct FlowResult
	{
		private IEnumerable<Tls13Result<HandshakeMessage>> messages;

		private DeserializationResult<HandshakeMessage> nextState;

		public FlowResult(IEnumerable<Tls13Result<HandshakeMessage>> messages, DeserializationResult<HandshakeMessage> nextState)
			: this()
		{
			Messages = messages;
			NextState = nextState;
		}

		public IEnumerable<Tls13Result<HandshakeMessage>> Messages
		{
			get
			{
				return messages;
			}
			private set
			{
				messages = value;
			}
		}

		public DeserializationResult<HandshakeMessage> NextState
		{
			get
			{
				return nextState;
			}
			private set
			{
				nextState = value;
			}
		}
	}

	private sealed class MessageFlowContext
	{
		public ContentTypeHandler Deserializer;

		public ILogSink Logger;

		public Task<ChannelResult<DeserializationResult<HandshakeMessage>, Tls13Result<HandshakeMessage>>> ReadFlightAsync(DeserializeRecordResult record, DeserializationResult<HandshakeMessage> previous, ISessionContext session)
		{
			FlowResult result = ReadMessages(Deserializer, previous, record, session, Logger);
			DeserializationResult<HandshakeMessage> nextState = result.NextState;
			// Unread bytes left after the loop mean a handshake message spans this record and the
			// next.
			if (!nextState.Body.IsEmpty)
			{
				record.MarkHandshakeFragmented();
			}
			return TaskExtensions2.FromResult(ResultBuilder.FromMany<Tls13Result<HandshakeMessage>, DeserializationResult<HandshakeMessage>>(nextState, result.Messages));
		}
	}

	private sealed class ReadState
	{
		public List<Tls13Result<HandshakeMessage>> Records;

		public DeserializationResult<HandshakeMessage> Current;

		public ByteSegment<byte> PendingData;

		public bool IsAlertReceived;

		public ContentTypeHandler Protocol;

		public ILogSink Log;

		/// <summary>
		/// Used when an earlier pass already parsed this message's header, so PendingData is read
		/// against that header.
		/// </summary>
		public DeserializationResult<HandshakeMessage> TransformWith(HandshakeHeader header)
		{
			return Protocol.DeserializeWithHeader(PendingData, header);
		}

		public DeserializationResult<HandshakeMessage> Transform()
		{
			return Protocol.Deserialize(PendingData);
		}

		public bool HandleMessage(HandshakeMessage message)
		{
			LogReceivedMessage(Log, message);
			Records.Add(message);
			// A TLS 1.2 ServerHello ends the loop after this message, leaving any remaining bytes
			// in Body.
			IsAlertReceived = IsTls12ServerHello(message);
			// Clearing the header makes the next pass start a new message from scratch while
			// keeping the unread bytes.
			Current = new DeserializationResult<HandshakeMessage>(Maybe<HandshakeHeader>.None, Current.Body);
			return true;
		}
	}

	private sealed class LengthContext
	{
		public int Offset;

		public int ComputeOffset(HandshakeHeader header)
		{
			// header.Length is cast to int before the held byte count is subtracted.
			return (int)header.Length - Offset;
		}
	}
}

/*
 * Implements a TLS record layer over an inner channel, with the handshake and alert logic left to
 * derived classes through three abstract hooks. Incoming bytes are collected in receiveBuffer,
 * split into records, decoded by the current read cipher and routed by content type: handshake and
 * alert bytes to the hooks, application data into a buffer that ReadAsync drains. Outgoing data is
 * framed and encoded by SendRecordAsync into outputBuffer and written out by FlushRecordsAsync.
 * The connection state, the negotiating, receiving and sending flags and the cipher swaps are
 * shared across these paths and guarded by stateLock. Any failure routes through
 * GetExceptionAsync, which marks the connection Strict (closed), may send a fatal alert, and
 * releases the stream and ciphers.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rebex;
using Rebex.Net;

internal abstract class TlsConnectionBase
{
	/// <summary>
	/// 16384 bytes is the largest plaintext fragment that SendRecordAsync puts in one record;
	/// longer payloads are split into chunks of this size.
	/// </summary>
	public const int MaxFragmentLength = 16384;
	public const int MaxPacketLength = 17408;
	public const int MaxCiphertextLength = 18432;
	/// <summary>
	/// 18437 is MaxCiphertextLength plus the 5-byte record header; each record buffer is allocated
	/// at this size, so one full record always fits.
	/// </summary>
	public const int MaxRecordSize = 18437;

	private iavw socketMethods;
	private int timeout;
	private volatile CompatibilityLevel state;
	private TlsParameters parameters;
	private iaus readCipher;
	private iaus writeCipher;
	private iaus pendingReadCipher;
	private iaus pendingWriteCipher;
	/// <summary>
	/// Collects handshake bytes across records until a whole message, meaning a 4-byte header plus
	/// its body, can be handed to ProcessHandshakeMessagesAsync.
	/// </summary>
	private readonly iaqj handshakeBuffer;
	/// <summary>
	/// Total length of the handshake message being assembled; int.MaxValue means its header has not
	/// been parsed yet.
	/// </summary>
	private int handshakeLength;
	/// <summary>
	/// Holds the first byte of an alert split across two records, or -1 when no byte is pending.
	/// </summary>
	private int inputAlert;
	private readonly byte[] packetBuffer;
	/// <summary>
	/// Raw bytes read from the channel; the first receivedLength bytes are valid and may hold more
	/// than one record.
	/// </summary>
	private readonly byte[] receiveBuffer;
	private int receivedLength;
	private readonly iaqj applicationData;
	private bool negotiating;
	private bool sending;
	private bool receiving;
	private bool unprotecting;
	private readonly byte[] recordBuffer;
	private byte[] emptyRecordBuffer;
	/// <summary>
	/// Encoded records wait here until FlushRecordsAsync writes them out in one call.
	/// </summary>
	private MemoryStream outputBuffer;
	protected bool initialized;
	/// <summary>
	/// Guards state, the flags and the application-data buffer. Where it is taken together with
	/// sendLock, sendLock is taken first.
	/// </summary>
	private readonly ewfu stateLock;
	protected int protocolVersion;
	private bool closedInvoked;
	private ILogWriter log;
	private readonly ewfu sendLock;
	private readonly ewfu writeLock;
	private readonly ewfu readLock;
	private ChannelBase innerStream;

	protected abstract Task ProcessHandshakeMessagesAsync(byte[] buffer, int offset, int count);

	protected abstract Task ProcessAlertAsync(byte[] buffer, int offset, int count);

	protected abstract Task DoHandshakeAsync();

	protected void LogData(LogLevel level, string info, byte[] buffer, int offset, int count)
	{
		// The field is copied into a local so that a concurrent change to LogWriter between the
		// null check and the write cannot cause a null dereference. The same pattern is used in
		// each logging helper.
		ILogWriter logWriter = log;
		if (logWriter != null && logWriter.Level <= level)
		{
			// The inner stream's hash code serves as the connection identifier in log entries.
			logWriter.Write(level, typeof(TlsSocket), InnerStream.GetHashCode(), "TLS", info, buffer, offset, count);
		}
	}

	protected void LogFormat(LogLevel level, string format, params object[] args)
	{
		ILogWriter logWriter = log;
		if (logWriter != null && logWriter.Level <= level)
		{
			logWriter.Write(level, typeof(TlsSocket), InnerStream.GetHashCode(), "TLS", string.Format(format, args));
		}
	}

	protected void LogMessage(LogLevel level, string info)
	{
		ILogWriter logWriter = log;
		if (logWriter != null && logWriter.Level <= level)
		{
			logWriter.Write(level, typeof(TlsSocket), InnerStream.GetHashCode(), "TLS", info);
		}
	}

	protected void LogLazy(LogLevel level, Func<string> getInfo)
	{
		// The message delegate runs only after the level check passes, so costly text is never
		// built when it would be filtered out.
		ILogWriter logWriter = log;
		if (logWriter != null && logWriter.Level <= level)
		{
			logWriter.Write(level, typeof(TlsSocket), InnerStream.GetHashCode(), "TLS", getInfo());
		}
	}

	/// <summary>
	/// Gets or sets the logging interface.
	/// </summary>
	public ILogWriter LogWriter
	{
		get
		{
			return log;
		}
		set
		{
			log = value;
		}
	}

	public ChannelBase InnerStream
	{
		get
		{
			return innerStream;
		}
		private set
		{
			innerStream = value;
		}
	}

	public int Timeout
	{
		get
		{
			return timeout;
		}
		set
		{
			// Zero, negative values and int.MaxValue are all stored as -1, so the timeout helper
			// only ever sees a positive limit or -1.
			if (value <= 0 || value == int.MaxValue)
			{
				value = -1;
			}
			timeout = value;
		}
	}

	public TlsParameters Parameters
	{
		get
		{
			return parameters;
		}
	}

	public CompatibilityLevel State
	{
		get
		{
			return state;
		}
	}

	public TlsProtocol ProtocolVersion
	{
		get
		{
			return (TlsProtocol)protocolVersion;
		}
	}

	protected async Task<bool> HasPendingDataAsync()
	{
		// Returns false if the state is already Compatible. Otherwise it switches the state to
		// Compatible and returns true, so only the first caller after a change gets true.
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			if (state == CompatibilityLevel.Compatible)
			{
				return false;
			}
			state = CompatibilityLevel.Compatible;
		}
		return true;
	}

	public Task<bool> CanReadAsync
	{
		get
		{
			return CheckCanReadAsync();
		}
	}

	private async Task<bool> CheckCanReadAsync()
	{
		// While Strict (closed), reading is possible only if decoded application data is still
		// buffered. In any other state it reports true.
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			if (state == CompatibilityLevel.Strict)
			{
				return applicationData.Length > 0L;
			}
			return true;
		}
	}

	internal iaus PendingReadCipher
	{
		get
		{
			return pendingReadCipher;
		}
		set
		{
			pendingReadCipher = value;
		}
	}

	internal iaus PendingWriteCipher
	{
		get
		{
			return pendingWriteCipher;
		}
		set
		{
			pendingWriteCipher = value;
		}
	}

	internal iaus ReadCipher
	{
		get
		{
			return readCipher;
		}
	}

	internal iaus WriteCipher
	{
		get
		{
			return writeCipher;
		}
	}

	protected TlsConnectionBase(iavw methods, ChannelBase innerStream, TlsParameters parameters)
	{
		// Both ciphers start as iaus.cyvm. ProcessApplicationDataRecordAsync rejects application
		// data while the read cipher is still this initial value.
		readCipher = iaus.cyvm;
		writeCipher = iaus.cyvm;
		handshakeBuffer = new iaqj();
		handshakeLength = int.MaxValue;
		inputAlert = -1;
		packetBuffer = new byte[MaxRecordSize];
		receiveBuffer = new byte[MaxRecordSize];
		applicationData = new iaqj();
		recordBuffer = new byte[MaxRecordSize];
		emptyRecordBuffer = new byte[MaxRecordSize];
		outputBuffer = new MemoryStream();
		stateLock = new ewfu();
		sendLock = new ewfu();
		writeLock = new ewfu();
		readLock = new ewfu();
		InnerStream = innerStream;
		socketMethods = methods;
		this.parameters = parameters;
		// 768 (0x0300) is placed in outgoing record headers and compared with incoming ones.
		// ReceivePacketAsync replaces it with the peer's version while the state is Compatible.
		protocolVersion = 768;
	}

	private void HandleChangeCipherSpec(byte[] buffer, int offset, int length)
	{
		// A ChangeCipherSpec is accepted only when a pending read cipher has been installed
		// beforehand, and its body must be exactly one byte equal to 1.
		if (pendingReadCipher == null)
		{
			throw new TlsException(AlertDescription.UnexpectedMessage, string.Format("Received unexpected {0}.", "ChangeCipherSpec"));
		}
		if (length != 1)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "ChangeCipherSpec"));
		}
		if (buffer[offset] != 1)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "ChangeCipherSpec"));
		}
		// The swap takes effect for the next record, because ReceivePacketAsync decodes each
		// record with whatever readCipher holds at that moment. The replaced cipher is released
		// through xlut.
		iaus previous = readCipher;
		readCipher = pendingReadCipher;
		pendingReadCipher = null;
		if (previous != null)
		{
			previous.xlut();
		}
		socketMethods.edhc(TlsDebugEventType.ChangeCipherSpec, TlsDebugEventSource.Received, TlsDebugLevel.Detailed, buffer, offset, length);
	}

	private async Task ProcessSslv2RecordAsync(byte[] buffer, int offset, int count)
	{
		await ProcessHandshakeMessagesAsync(buffer, offset, count).ConfigureAwait(false);
	}

	private async Task ProcessHandshakeRecordAsync(byte[] buffer, int offset, int count)
	{
		// Handshake messages may span several records, or several may share one record, so bytes
		// are appended and whole messages are cut off the front in a loop.
		handshakeBuffer.Write(buffer, offset, count);
		while (handshakeBuffer.Length >= 4L)
		{
			if (handshakeLength == int.MaxValue)
			{
				// The header is a type byte followed by a 24-bit big-endian body length. For
				// example, bytes 1 to 3 of 0, 1, 2 give 4 + 0 + 256 + 2 = 262 bytes in total.
				handshakeLength = 4 + handshakeBuffer[1] * 65536 + handshakeBuffer[2] * 256 + handshakeBuffer[3];
			}
			if (handshakeBuffer.Length < handshakeLength)
			{
				break;
			}
			await ProcessHandshakeMessagesAsync(handshakeBuffer.GetBuffer(), 0, handshakeLength).ConfigureAwait(false);
			// The processed message is removed from the front, and the sentinel is reset so the
			// next header is parsed on the next pass.
			handshakeBuffer.urit(handshakeLength);
			handshakeLength = int.MaxValue;
		}
	}

	private async Task ProcessAlertRecordAsync(byte[] buffer, int offset, int count)
	{
		// An alert record with no body is rejected as a decode error.
		if (count == 0)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "Alert"));
		}
		// Each alert is two bytes. A byte left over from the previous alert record is paired here
		// with the first byte of this record. For example, a 3-byte record yields one alert and
		// saves one byte, and a following 1-byte record completes the second alert.
		if (inputAlert != -1)
		{
			byte[] bytes = new byte[2];
			bytes[0] = (byte)inputAlert;
			bytes[1] = buffer[offset];
			await ProcessAlertAsync(bytes, 0, 2).ConfigureAwait(false);
			inputAlert = -1;
			offset++;
			count--;
		}
		while (count > 1)
		{
			await ProcessAlertAsync(buffer, offset, 2).ConfigureAwait(false);
			offset += 2;
			count -= 2;
		}
		if (count == 1)
		{
			inputAlert = buffer[offset];
		}
	}

	private async Task ProcessApplicationDataRecordAsync(byte[] buffer, int offset, int count)
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// Application data is accepted only after the read cipher has moved off its initial
			// value, which happens through a ChangeCipherSpec.
			if (readCipher == iaus.cyvm)
			{
				throw new TlsException(AlertDescription.UnexpectedMessage, "Received unencrypted application data.");
			}
			applicationData.Write(buffer, offset, count);
		}
	}

	private async Task<bool> ReceiveBytesAsync(int minimumCount)
	{
		// Bytes left over from earlier reads may already satisfy the request without touching the
		// channel.
		if (receivedLength >= minimumCount)
		{
			return true;
		}
		// Once closed, no more bytes can arrive, so the partial record is logged and discarded and
		// the caller sees end of stream.
		if (state == CompatibilityLevel.Strict)
		{
			LogData(LogLevel.Debug, "Incomplete TLS packet received before closed connection:", receiveBuffer, 0, receivedLength);
			receivedLength = 0;
			return false;
		}
		while (true)
		{
			int bytesRead;
			try
			{
				// Reads only into the free space after the buffered bytes, so the buffer never
				// grows past one maximum record.
				ByteSegment<byte> segment = ArrayExtensions.SliceRange(receiveBuffer, receivedLength, MaxRecordSize - receivedLength);
				bytesRead = await InnerStream.mtfj((ArraySegment<byte>)segment).ConfigureAwait(false);
			}
			catch (SocketException)
			{
				LogFormat((LogLevel)20, "TLS socket error, {0} bytes of data were received.", new object[]
				{
					receivedLength
				});
				throw;
			}
			// A zero-byte read means the peer closed the channel. The stream and ciphers are
			// released, the closed event is raised, and false is returned.
			if (bytesRead == 0)
			{
				LogFormat((LogLevel)20, "TLS socket was closed, {0} bytes of data were received.", new object[]
				{
					receivedLength
				});
				await DisposeInnerStreamAsync().ConfigureAwait(false);
				CallOnClosedMethod();
				return false;
			}
			receivedLength += bytesRead;
			if (receivedLength >= minimumCount)
			{
				return true;
			}
		}
	}

	private async Task<int> ReceivePacketAsync()
	{
		try
		{
			// Returns 0 when the channel closes before a 5-byte header arrives.
			// ProcessPendingPacketsAsync treats 0 as nothing received.
			if (!await TaskExtensions2.Timeout(ReceiveBytesAsync(5), timeout).ConfigureAwait(false))
			{
				return 0;
			}
		}
		catch (TimeoutException)
		{
			throw new TlsException("The operation was not completed within the specified time limit.");
		}
		int packetLength = 0;
		// Bytes 1 and 2 form a big-endian version. A normal header such as 23, 3, 3, 0, 32 gives
		// version 771, which is within [256, 1024), and a length of 32 + 5 = 37.
		int version = (receiveBuffer[1] << 8) + receiveBuffer[2];
		if (version < 256 || version >= 1024)
		{
			// Headers outside that range are accepted only while the state is Compatible, and only
			// in the two- or three-byte header form checked below. Everything else is rejected
			// with a ProtocolVersion alert.
			if (state == CompatibilityLevel.Compatible)
			{
				packetLength = ((receiveBuffer[0] & 63) << 8) + receiveBuffer[1];
				if (packetLength > 0)
				{
					// The header length is 2 bytes when the top bit of byte 0 is set and 3 bytes
					// otherwise, so the message type sits at index 2 or 3.
					byte messageType = (receiveBuffer[0] & 128) != 0 ? receiveBuffer[2] : receiveBuffer[3];
					if (messageType == 1)
					{
						if ((receiveBuffer[0] & 128) == 0)
						{
							// The rewrite drops the 2- or 3-byte header and puts type 1 at byte 0.
							// The record then spans exactly packetLength bytes, and the dispatch
							// switch sends it to ProcessSslv2RecordAsync.
							receiveBuffer[0] = messageType;
							receiveBuffer[1] = receiveBuffer[4];
							Array.Copy(receiveBuffer, 5, receiveBuffer, 2, receivedLength - 5);
							receivedLength -= 3;
						}
						else
						{
							receiveBuffer[0] = messageType;
							receiveBuffer[1] = receiveBuffer[3];
							receiveBuffer[2] = receiveBuffer[4];
							Array.Copy(receiveBuffer, 5, receiveBuffer, 3, receivedLength - 5);
							receivedLength -= 2;
						}
					}
					else
					{
						packetLength = 0;
					}
				}
			}
			if (packetLength == 0)
			{
				LogData(LogLevel.Debug, "Invalid TLS packet received:", receiveBuffer, 0, receivedLength);
				// The first four raw bytes are attached to the exception as ASCII text under the
				// key TlsData.
				string header = EncodingTools.ASCII.GetString(receiveBuffer, 0, 4);
				TlsException ex = new TlsException(AlertDescription.ProtocolVersion);
				ex.Data["TlsData"] = header;
				throw ex;
			}
		}
		else
		{
			packetLength = (receiveBuffer[3] << 8) + receiveBuffer[4] + 5;
		}
		// The header alone may arrive before the body, so the read continues until the whole
		// record is buffered. A close at this point is an error, not end of stream.
		if (packetLength > receivedLength)
		{
			try
			{
				if (!await TaskExtensions2.Timeout(ReceiveBytesAsync(packetLength), timeout).ConfigureAwait(false))
				{
					throw new TlsException("Connection was closed by the remote connection end.");
				}
			}
			catch (TimeoutException)
			{
				throw new TlsException("The operation was not completed within the specified time limit.");
			}
		}
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// A record whose version differs from protocolVersion is an error unless the state is
			// Compatible. In that state the peer's version is adopted, and for versions below 768
			// a fixed byte sequence is first written to the channel.
			if (protocolVersion != version)
			{
				if (state != CompatibilityLevel.Compatible)
				{
					throw new TlsException(AlertDescription.ProtocolVersion);
				}
				if (version < 768)
				{
					byte[] error = new byte[] { 128, 3, 0, 0, 1 };
					await InnerStream.idpp((ArraySegment<byte>)ArrayExtensions.ToSlice(error)).ConfigureAwait(false);
				}
				protocolVersion = version;
			}
		}
		Array.Copy(receiveBuffer, 0, packetBuffer, 0, packetLength);
		// The cipher works on a copy in packetBuffer. Its return value is used as the record's
		// length from here on.
		int result = readCipher.xlus(packetBuffer, packetLength);
		receivedLength -= packetLength;
		// Any bytes after this record belong to the next one and are moved to the front of the
		// buffer.
		Array.Copy(receiveBuffer, packetLength, receiveBuffer, 0, receivedLength);
		return result;
	}

	internal async Task WaitForDataAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// Only one caller receives at a time. Others yield and return at once, and their
			// callers' loops re-check state and buffers.
			if (receiving)
			{
				Thread.Sleep(0);
				return;
			}
			receiving = true;
		}
		// Processes a single record, then clears the receiving flag through MarkNotReceivingAsync.
		await AsyncHelper.sqvf(ProcessPendingPacketsAsync(), MarkNotReceivingAsync).ConfigureAwait(false);
	}

	private async Task ProcessPendingPacketsAsync()
	{
		Exception error = null;
		try
		{
			// DisposeInnerStreamAsync sets readCipher to null, so a disposed connection stops
			// receiving here.
			if (readCipher == null)
			{
				return;
			}
			int packetLength = await ReceivePacketAsync().ConfigureAwait(false);
			if (packetLength == 0)
			{
				return;
			}
			LogData(LogLevel.Verbose, "Received TLS packet: ", packetBuffer, 0, packetLength);
			// A record with no body beyond the 5-byte header is not dispatched.
			if (packetLength > 5)
			{
				switch (packetBuffer[0])
				{
					case 1:
						// A rewritten SSLv2-style record is passed whole from offset 0. The other
						// types are passed without their 5-byte header.
						await ProcessSslv2RecordAsync(packetBuffer, 0, packetLength).ConfigureAwait(false);
						break;
					case 20:
						HandleChangeCipherSpec(packetBuffer, 5, packetLength - 5);
						break;
					case 21:
						await ProcessAlertRecordAsync(packetBuffer, 5, packetLength - 5).ConfigureAwait(false);
						break;
					case 22:
						await ProcessHandshakeRecordAsync(packetBuffer, 5, packetLength - 5).ConfigureAwait(false);
						break;
					case 23:
						await ProcessApplicationDataRecordAsync(packetBuffer, 5, packetLength - 5).ConfigureAwait(false);
						break;
					default:
						socketMethods.edhc(TlsDebugEventType.UnknownMessageType, TlsDebugEventSource.Received, TlsDebugLevel.Detailed, packetBuffer, 5, packetLength - 5);
						break;
				}
			}
		}
		catch (SocketException ex)
		{
			error = ex;
		}
		catch (Exception ex)
		{
			error = ex;
		}
		if (error != null)
		{
			// Any failure is converted by GetExceptionAsync, which also marks the connection
			// closed. The converted exception is thrown in place of the original.
			Exception pendingException = await GetExceptionAsync(error, "TLS socket was closed").ConfigureAwait(false);
			throw pendingException;
		}
	}

	protected async Task SendRecordAsync(TlsContentType contentType, byte[] buffer, int offset, int count)
	{
		// Payloads longer than one fragment are sent as full 16384-byte records first. For
		// example, 40000 bytes becomes 16384, 16384 and then 7232 bytes in the final call.
		while (count > MaxFragmentLength)
		{
			await SendRecordAsync(contentType, buffer, offset, MaxFragmentLength).ConfigureAwait(false);
			offset += MaxFragmentLength;
			count -= MaxFragmentLength;
		}
		using (await sendLock.bmwk().ConfigureAwait(false))
		{
			// The payload is copied behind a 5-byte header: content type, protocol version (high,
			// low) and payload length (high, low).
			Array.Copy(buffer, offset, recordBuffer, 5, count);
			recordBuffer[0] = (byte)contentType;
			recordBuffer[1] = (byte)(protocolVersion >> 8);
			recordBuffer[2] = (byte)(protocolVersion & 255);
			recordBuffer[3] = (byte)(count >> 8);
			recordBuffer[4] = (byte)(count & 255);
			// Once initialized is set, each non-empty application-data record is preceded by an
			// empty application-data record, encoded with the same cipher and buffered before it.
			if (count > 0 && initialized && contentType == TlsContentType.ApplicationData)
			{
				emptyRecordBuffer[0] = 23;
				emptyRecordBuffer[1] = recordBuffer[1];
				emptyRecordBuffer[2] = recordBuffer[2];
				emptyRecordBuffer[3] = 0;
				emptyRecordBuffer[4] = 0;
				LogData(LogLevel.Verbose, "Sent TLS packet: ", emptyRecordBuffer, 0, 5);
				int length = writeCipher.xlus(emptyRecordBuffer, 5);
				outputBuffer.Write(emptyRecordBuffer, 0, length);
			}
			LogData(LogLevel.Verbose, "Sent TLS packet: ", recordBuffer, 0, count + 5);
			count = writeCipher.xlus(recordBuffer, count + 5);
			// The ChangeCipherSpec record is encoded with the old write cipher. The pending cipher
			// is swapped in only afterwards, so later records use the new one.
			if (contentType == TlsContentType.ChangeCipherSpec)
			{
				iaus previous = writeCipher;
				writeCipher = pendingWriteCipher;
				pendingWriteCipher = null;
				if (previous != null)
				{
					previous.xlut();
				}
			}
			outputBuffer.Write(recordBuffer, 0, count);
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				// Marks buffered output that has not been flushed. ClearOutputAsync resets the
				// flag, and UnprotectAsync checks it.
				sending = true;
			}
		}
	}

	internal async Task FlushRecordsAsync()
	{
		using (await sendLock.bmwk().ConfigureAwait(false))
		{
			// Nothing to write; this also keeps flushes with no preceding SendRecordAsync from
			// touching the channel.
			if (outputBuffer.Length == 0L)
			{
				return;
			}
			await AsyncHelper.sqvf(WriteBufferedDataAsync(), ClearOutputAsync).ConfigureAwait(false);
		}
	}

	private async Task WriteBufferedDataAsync()
	{
		// GetBuffer exposes the stream's internal array, so only the first Length bytes are taken.
		ByteSegment<byte> segment = new ByteSegment<byte>(outputBuffer.GetBuffer(), 0, (int)outputBuffer.Length);
		await ChannelExtensions.WriteBytesAsync(InnerStream, segment).ConfigureAwait(false);
	}

	internal async Task MarkSecuredAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// Only a Compatible connection becomes Modern here. Clearing negotiating also releases
			// the wait loops in WriteAsync and NegotiateAsync.
			if (state == CompatibilityLevel.Compatible)
			{
				state = CompatibilityLevel.Modern;
			}
			negotiating = false;
		}
		socketMethods.edha(TlsDebugEventType.Secured, TlsDebugEventSource.Unspecified, TlsDebugLevel.Important);
	}

	protected async Task SendAlertAsync(byte level, byte description, bool leaveOpen)
	{
		Alert alert = new Alert(level, description);
		byte[] alertBytes = alert.hcez();
		// Level 2 (fatal) or description 0 makes this alert close the connection.
		bool isFatal = level == 2;
		bool closing = isFatal || description == 0;
		// During unprotect, a call with leaveOpen false sends nothing and just sets the state to
		// Legacy. A call with leaveOpen true sends the alert but never closes.
		if (unprotecting)
		{
			if (!leaveOpen)
			{
				using (await stateLock.bmwk().ConfigureAwait(false))
				{
					state = CompatibilityLevel.Legacy;
				}
				return;
			}
			closing = false;
		}
		socketMethods.edhc(TlsDebugEventType.Alert, TlsDebugEventSource.Sent, TlsDebugLevel.Important, alertBytes, 0, alertBytes.Length);
		if (closing)
		{
			CallOnClosedMethod();
		}
		// Sends and flushes the alert at once. For closing alerts it then marks the state Strict,
		// calls idpq on the channel, and disposes the stream unless leaveOpen is set.
		await AsyncHelper.squx(async () =>
		{
			await SendRecordAsync(alert.ContentType, alertBytes, 0, alertBytes.Length).ConfigureAwait(false);
			await FlushRecordsAsync().ConfigureAwait(false);
			if (!closing)
			{
				return;
			}
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				state = CompatibilityLevel.Strict;
				await InnerStream.idpq().ConfigureAwait(false);
			}
			if (leaveOpen)
			{
				return;
			}
			await DisposeInnerStreamAsync().ConfigureAwait(false);
		}, async (Exception error) =>
		{
			await DisposeInnerStreamAsync().ConfigureAwait(false);
			// Socket and disposal errors are expected when a closing alert meets a channel the
			// peer has already dropped, so they are ignored in that case. Other errors are
			// converted and thrown.
			if ((error is SocketException || error is ObjectDisposedException) && closing)
			{
				return;
			}
			Exception wrapped = await GetExceptionAsync(error, "Error while sending alert packet").ConfigureAwait(false);
			throw wrapped;
		}).ConfigureAwait(false);
	}

	public async Task WriteAsync(byte[] buffer, int offset, int count)
	{
		using (await writeLock.bmwk().ConfigureAwait(false))
		{
			bool isNegotiating;
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				if (state == CompatibilityLevel.Legacy)
				{
					throw new TlsException("Socket has not been secured yet.");
				}
				if (state == CompatibilityLevel.Strict)
				{
					throw new InvalidOperationException("Socket was closed.");
				}
				isNegotiating = negotiating;
			}
			// Application data waits until negotiation ends, checking the flag every millisecond
			// under stateLock.
			while (isNegotiating)
			{
				await TaskUtilities.Delay(1).ConfigureAwait(false);
				using (await stateLock.bmwk().ConfigureAwait(false))
				{
					isNegotiating = negotiating;
				}
			}
			await SendRecordAsync(TlsContentType.ApplicationData, buffer, offset, count).ConfigureAwait(false);
			// Each write is flushed immediately. A failure goes through GetExceptionAsync, so the
			// connection is closed.
			await AsyncHelper.squx(FlushCoreAsync, WrapWriteErrorAsync).ConfigureAwait(false);
		}
	}

	public async Task<int> ReadAsync(byte[] buffer, int offset, int count, bool blocking)
	{
		using (await readLock.bmwk().ConfigureAwait(false))
		{
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				if (state == CompatibilityLevel.Legacy)
				{
					throw new TlsException("Socket has not been secured yet.");
				}
				// A closed connection with nothing buffered reports end of stream as 0.
				if (applicationData.Length == 0L && state == CompatibilityLevel.Strict)
				{
					return 0;
				}
			}
			return await AsyncHelper.sqvg(ReadApplicationDataAsync(buffer, offset, count, blocking), ResetReceivingAsync).ConfigureAwait(false);
		}
	}

	private async Task<int> ReadApplicationDataAsync(byte[] buffer, int offset, int count, bool blocking)
	{
		while (true)
		{
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				if (applicationData.Length > 0L)
				{
					break;
				}
				if (state == CompatibilityLevel.Strict)
				{
					return 0;
				}
			}
			// Blocking reads loop until data arrives or the state becomes Strict. Non-blocking
			// reads make one receive attempt and then return whatever is buffered, which may be 0
			// bytes.
			await WaitForDataAsync().ConfigureAwait(false);
			if (!blocking)
			{
				break;
			}
		}
		// Copies at most count bytes and removes them from the front of the buffer, leaving the
		// rest for the next read.
		int bytesCopied = Math.Min(count, (int)applicationData.Length);
		Array.Copy(applicationData.GetBuffer(), 0, buffer, offset, bytesCopied);
		applicationData.urit(bytesCopied);
		return bytesCopied;
	}

	public async Task NegotiateAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// A second call while negotiation is running returns at once without waiting for it to
			// finish.
			if (negotiating)
			{
				return;
			}
			negotiating = true;
		}
		if ((Parameters.Version & TlsVersion.SSL30) != 0)
		{
			LogMessage(LogLevel.Info, "Warning: SSL 3.0 has been deprecated. According to RFC 7568, it must no longer be used.");
		}
		await DoHandshakeAsync().ConfigureAwait(false);
		// After the handshake starts, records are pumped until MarkSecuredAsync clears
		// negotiating. A close during this loop ends it as described below.
		while (negotiating)
		{
			await WaitForDataAsync().ConfigureAwait(false);
			if (state == CompatibilityLevel.Strict)
			{
				// With AllowCloseWhileNegotiating set, a close during negotiation returns normally
				// instead of throwing.
				if ((Parameters.Options & TlsOptions.AllowCloseWhileNegotiating) != 0)
				{
					negotiating = false;
					return;
				}
				LogMessage(LogLevel.Debug, "TLS socket closed while negotiation was in progress.");
				string message = "Connection was closed by the remote connection end.";
				// The hint is added only when SSL 3.0 is the only version set, not when it is one
				// of several.
				if (Parameters.Version == TlsVersion.SSL30)
				{
					message = message + " Try enabling TLS 1.2, 1.1 or 1.0 instead of legacy SSL 3.0.";
				}
				TlsException ex = new TlsException(message);
				ex.SetStatus(NetworkSessionExceptionStatus.ConnectionClosed);
				throw ex;
			}
		}
	}

	internal bool HasReceivedData
	{
		get
		{
			return receivedLength > 0;
		}
	}

	public int ApplicationDataLength
	{
		get
		{
			return (int)applicationData.Length;
		}
	}

	public async Task UnprotectAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// Unprotect is refused while a negotiation or another unprotect is running. It is a
			// no-op unless the state is Modern.
			if (negotiating || unprotecting)
			{
				throw new TlsException("Silent unprotect is not possible at the moment, because sending or receiving is in progress.");
			}
			if (state != CompatibilityLevel.Modern)
			{
				return;
			}
			unprotecting = true;
		}
		// Silent unprotect sends no alert and only marks the state Strict. It is refused if a
		// receive or unflushed send is flagged.
		if ((Parameters.Options & TlsOptions.SilentUnprotect) != 0)
		{
			if (receiving || sending)
			{
				throw new TlsException("Silent unprotect is not possible at the moment, because sending or receiving is in progress.");
			}
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				state = CompatibilityLevel.Strict;
			}
			return;
		}
		// Sends a warning-level alert with description 0 and keeps the channel open, then pumps
		// records until the state leaves Modern. Ending up Strict means the peer closed instead of
		// completing the unprotect.
		await SendAlertAsync(1, 0, true).ConfigureAwait(false);
		while (state == CompatibilityLevel.Modern)
		{
			await WaitForDataAsync().ConfigureAwait(false);
		}
		if (state == CompatibilityLevel.Strict)
		{
			throw new TlsException("Connection was closed by the remote connection end.");
		}
	}

	private void CallOnClosedMethod()
	{
		// The closed event is raised at most once per connection, although several paths call this
		// method.
		if (closedInvoked)
		{
			return;
		}
		closedInvoked = true;
		socketMethods.edha(TlsDebugEventType.Closed, TlsDebugEventSource.Unspecified, TlsDebugLevel.Important);
	}

	private async Task<Exception> GetExceptionAsync(Exception exception, string description)
	{
		LogFormat((LogLevel)20, description + ": {0}", new object[]
		{
			exception
		});
		bool wrap = true;
		TlsException tlsError = exception as TlsException;
		SocketException socketError = exception as SocketException;
		int errorCode = socketError != null ? SocketErrorHelper.GetErrorCode(socketError) : 0;
		// These three socket error codes are reported as a closed connection with ConnectionClosed
		// status, and the result is returned without another wrapping layer.
		if (errorCode == 10038 || errorCode == 10053 || errorCode == 10054)
		{
			tlsError = new TlsException("Connection was closed by the remote connection end.", exception);
			tlsError.SetStatus(NetworkSessionExceptionStatus.ConnectionClosed);
			wrap = false;
			exception = tlsError;
		}
		// Only the first failure tears the connection down. After a remote alert the stream is
		// just disposed; otherwise a fatal alert is tried, and errors while sending it are
		// ignored.
		if (state != CompatibilityLevel.Strict)
		{
			using (await stateLock.bmwk().ConfigureAwait(false))
			{
				state = CompatibilityLevel.Strict;
			}
			if (tlsError != null && tlsError.IsRemote)
			{
				await DisposeInnerStreamAsync().ConfigureAwait(false);
			}
			else
			{
				byte alertDescription;
				if (tlsError != null && tlsError.AlertDetails != null)
				{
					alertDescription = tlsError.AlertDetails.Description;
				}
				else
				{
					// Used when the error carries no alert details of its own.
					alertDescription = 80;
				}
				try
				{
					await SendAlertAsync(2, alertDescription, true).ConfigureAwait(false);
				}
				catch
				{
				}
			}
		}
		CallOnClosedMethod();
		// Non-TLS errors become a fatal InternalError TlsException. TLS errors are wrapped,
		// keeping their message, unless they came from the socket-code conversion above.
		if (tlsError == null)
		{
			return new TlsException(SignatureKind.Fatal, AlertDescription.InternalError, exception.Message, exception);
		}
		if (wrap)
		{
			return new TlsException(tlsError.Message, tlsError);
		}
		return tlsError;
	}

	private async Task DisposeInnerStreamAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// The state becomes Strict even if closing the stream throws. Exceptions here are
			// swallowed, so disposal can run repeatedly from several paths.
			state = CompatibilityLevel.Strict;
			try
			{
				await InnerStream.twuw().ConfigureAwait(false);
				// Each cipher is released through xlut and set to null. A null readCipher then
				// stops ProcessPendingPacketsAsync.
				if (readCipher != null)
				{
					readCipher.xlut();
					readCipher = null;
				}
				if (writeCipher != null)
				{
					writeCipher.xlut();
					writeCipher = null;
				}
				if (pendingReadCipher != null)
				{
					pendingReadCipher.xlut();
					pendingReadCipher = null;
				}
				if (pendingWriteCipher != null)
				{
					pendingWriteCipher.xlut();
					pendingWriteCipher = null;
				}
			}
			catch
			{
			}
		}
	}

	public async Task CloseAsync()
	{
		LogMessage(LogLevel.Debug, "Closing TLS socket.");
		CompatibilityLevel previousState;
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			previousState = state;
		}
		// A connection that is already closed only has its stream and ciphers released again.
		if (previousState == CompatibilityLevel.Strict)
		{
			await DisposeInnerStreamAsync().ConfigureAwait(false);
			return;
		}
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			// A Legacy connection keeps its state, so SendCloseNotifyAsync skips the alert for it.
			if (previousState != CompatibilityLevel.Legacy)
			{
				state = CompatibilityLevel.Strict;
			}
		}
		// Tries to send close_notify, then disposes the stream through CloseStreamAsync.
		await AsyncHelper.sqvf(SendCloseNotifyAsync(), CloseStreamAsync).ConfigureAwait(false);
	}

	private async Task SendCloseNotifyAsync()
	{
		try
		{
			// Sends the warning-level description-0 alert unless the state is Legacy or
			// SilentClose is set. Any failure is ignored, since the connection is being closed
			// anyway.
			if (state != CompatibilityLevel.Legacy && (Parameters.Options & TlsOptions.SilentClose) == 0)
			{
				await SendAlertAsync(1, 0, true).ConfigureAwait(false);
			}
		}
		catch
		{
		}
	}

	private async Task MarkNotReceivingAsync()
	{
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			receiving = false;
		}
	}

	private async Task ClearOutputAsync()
	{
		// Truncates the buffer but keeps its capacity for the next batch of records.
		outputBuffer.SetLength(0L);
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			sending = false;
		}
	}

	private async Task FlushCoreAsync()
	{
		await FlushRecordsAsync().ConfigureAwait(false);
	}

	private async Task WrapWriteErrorAsync(Exception error)
	{
		Exception wrapped = await GetExceptionAsync(error, "Error while sending data over TLS").ConfigureAwait(false);
		throw wrapped;
	}

	private async Task ResetReceivingAsync()
	{
		// Clears the receiving flag after ReadAsync, so later callers of WaitForDataAsync can
		// receive again.
		using (await stateLock.bmwk().ConfigureAwait(false))
		{
			receiving = false;
		}
	}

	private async Task CloseStreamAsync()
	{
		await DisposeInnerStreamAsync().ConfigureAwait(false);
	}
}

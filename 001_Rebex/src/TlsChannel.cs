/// <summary>
/// Wraps a lower channel in a TLS 1.3 connection: the constructor asks the connection factory for a
/// DuplexChannel and keeps its sender, receiver and handshake controller, and the read, write and
/// query members forward to them. Most of them first check the disposed flag and then await the
/// controller's Closing task, which HandshakeCompletion also exposes, so no data moves before that
/// task ends. CloseAsync closes the sender and then the lower channel; FlushAsync, which Dispose
/// blocks on, closes, flushes the duplex channel and the lower channel, and marks the channel
/// disposed.
/// </summary>
internal class TlsChannel : ChannelBase2, ChannelBase, IAsyncStreamPipe, IProtocolClient, IStreamSender, IAsyncReader, IChannelSession, IFlushable, ISocketHolder, IAsyncCounter, ICertificateReceiver, ICipherReceiver, System.IDisposable
{
	/// <summary>
	/// Shared by all instances and raised atomically in NextChannelId, so the first channel gets id
	/// 1, the next 2, and so on.
	/// </summary>
	private static int channelCounter;

	private readonly IConnectionFactory connectionFactory;

	private readonly HandshakeSettings2 settings;

	private readonly int channelId;

	private readonly ILogSink logSink;

	private readonly ChannelBase lowerLayer;

	/// <summary>
	/// An already completed task holding lowerLayer; CloseLowerLayerAsync and
	/// DisposeLowerLayerAsync await it to reach the lower channel.
	/// </summary>
	private readonly System.Threading.Tasks.Task<ChannelBase> lowerLayerTask;

	/// <summary>
	/// Returns the lower channel as an IAsyncCounter, or None; GetCounter uses it until
	/// HandshakeCompletion has finished.
	/// </summary>
	private readonly System.Func<Maybe<IAsyncCounter>> lowerLayerCounter;

	/// <summary>
	/// Returns the receiver as an IAsyncCounter, or None; GetCounter uses it once
	/// HandshakeCompletion has finished.
	/// </summary>
	private readonly System.Func<Maybe<IAsyncCounter>> receiverCounter;

	/// <summary>
	/// Becomes true in FlushAsync's finally block; from then on every member that calls
	/// ThrowIfDisposed throws.
	/// </summary>
	private bool disposed;

	private ITlsConnection connection;

	private IStreamSender receiver;

	private IAsyncStreamPipe sender;

	private DuplexChannel duplexChannel;

	public TlsChannel(ChannelBase lowerLayer, IConnectionFactory dataFlowEntryNodesFactory, HandshakeSettings2 channelSettings)
		: this(lowerLayer, dataFlowEntryNodesFactory, (ILogSink) NullLogWriter.Instance, channelSettings)
	{
	}

	public TlsChannel(ChannelBase lowerLayer, IConnectionFactory dataFlowEntryNodesFactory, ILogSink logWriter, HandshakeSettings2 channelSettings)
	{
		// Arguments are checked in the order lowerLayer, factory, settings, so with several nulls
		// the exception names the first of these.
		if (lowerLayer != null)
		{
			if (dataFlowEntryNodesFactory != null)
			{
				if (channelSettings != null)
				{
					System.Collections.Generic.IEnumerable<ProtocolVersion> versions = channelSettings.AllowedVersions;
					// Settings whose AllowedVersions lack TLS 1.3 are rejected, even when other
					// versions are listed.
					if (!System.Linq.Enumerable.Any<ProtocolVersion>(versions, v => v == ProtocolVersion.Tls13))
					{
						throw new System.ArgumentException("TLS 1.3 is not allowed.", "channelSettings");
					}
					channelId = NextChannelId();
					this.lowerLayer = lowerLayer;
					connectionFactory = dataFlowEntryNodesFactory;
					settings = channelSettings;
					lowerLayerTask = TaskExtensions2.FromResult<ChannelBase>(lowerLayer);
					ILogSink sink = logWriter;
					// A null log writer falls back to NullLogWriter, so logSink is never null.
					if (logWriter == null)
					{
						sink = NullLogWriter.Instance;
					}
					logSink = sink;
					lowerLayerCounter = new System.Func<Maybe<IAsyncCounter>>(GetLowerLayerCounter);
					lowerLayerCounter = AsyncHelper.Memoize<Maybe<IAsyncCounter>>(lowerLayerCounter);
					receiverCounter = new System.Func<Maybe<IAsyncCounter>>(GetReceiverCounter);
					lowerLayerCounter = AsyncHelper.Memoize<Maybe<IAsyncCounter>>(lowerLayerCounter);
					// Runs last because InitializeLayers hands connectionFactory, settings,
					// logSink and ChannelId to the factory, so all of them must be set first.
					InitializeLayers(lowerLayer);
					disposed = false;
					return;
				}
				throw new System.ArgumentNullException("channelSettings");
			}
			throw new System.ArgumentNullException("dataFlowEntryNodesFactory");
		}
		throw new System.ArgumentNullException("lowerLayer");
	}

	public virtual System.Threading.Tasks.Task WriteAsync(HandshakeSettings message)
	{
		ThrowIfDisposed();
		// Unlike the reads and writes, this does not await Closing; the message goes straight to
		// the handshake controller.
		return connection.SendMessage(message);
	}

	public async System.Threading.Tasks.Task<int> ReceiveAsync(WriteMode mode)
	{
		ThrowIfDisposed();
		// If the Closing task faults, its exception comes out of this call before the receiver is
		// used.
		await connection.Closing.ConfigureAwait(false);
		return await receiver.ReceiveAsync(mode).ConfigureAwait(false);
	}

	public async System.Threading.Tasks.Task<int> ReceiveAsync(WriteMode mode, System.TimeSpan timeout)
	{
		ThrowIfDisposed();
		await connection.Closing.ConfigureAwait(false);
		return await receiver.ReceiveAsync(mode, timeout).ConfigureAwait(false);
	}

	public virtual async System.Threading.Tasks.Task<int> ReadSomeAsync(System.ArraySegment<byte> buffer)
	{
		ThrowIfDisposed();
		await connection.Closing.ConfigureAwait(false);
		return await receiver.ReadSomeAsync(buffer).ConfigureAwait(false);
	}

	public virtual async System.Threading.Tasks.Task<int> WriteSegmentAsync(System.ArraySegment<byte> buffer)
	{
		ThrowIfDisposed();
		await connection.Closing.ConfigureAwait(false);
		return await sender.WriteSegmentAsync(buffer).ConfigureAwait(false);
	}

	public virtual async System.Threading.Tasks.Task CloseAsync()
	{
		ThrowIfDisposed();
		await AsyncHelper.InvokeAsync(new System.Func<System.Threading.Tasks.Task>(sender.CloseAsync)).ConfigureAwait(false);
		await AsyncHelper.InvokeAsync(new System.Func<System.Threading.Tasks.Task>(CloseLowerLayerAsync)).ConfigureAwait(false);
	}

	public virtual void Dispose()
	{
		// Blocks the calling thread until FlushAsync ends; a second call returns at once because
		// disposed is then true.
		FlushAsync().Wait();
	}

	public virtual async System.Threading.Tasks.Task FlushAsync()
	{
		try
		{
			try
			{
				// Returns without work instead of throwing, so repeated Dispose calls do nothing.
				if (disposed)
				{
					return;
				}
				// disposed is still false here, so the ThrowIfDisposed checks in CloseAsync and
				// LowerLayerTask pass; the order is close, flush the duplex channel, then flush
				// the lower channel.
				await AsyncHelper.InvokeAsync(new System.Func<System.Threading.Tasks.Task>(CloseAsync)).ConfigureAwait(false);
				await AsyncHelper.InvokeAsync(new System.Func<System.Threading.Tasks.Task>(duplexChannel.FlushAsync)).ConfigureAwait(false);
				await AsyncHelper.InvokeAsync(new System.Func<System.Threading.Tasks.Task>(DisposeLowerLayerAsync)).ConfigureAwait(false);
			}
			catch (System.Exception ex)
			{
				// A failure in any of the three steps is logged at Verbose and not rethrown; the
				// steps after it are skipped.
				LogHelper.Write(logSink, Rebex.LogLevel.Verbose, "TLS", "Tls13Channel - Exception while disposing LowerLayer: {0}", new object[] { ex });
			}
		}
		finally
		{
			// Runs even after a failure, so the channel counts as disposed whether or not closing
			// succeeded.
			disposed = true;
		}
	}

	async System.Threading.Tasks.Task<int> IAsyncCounter.CountAsync()
	{
		ThrowIfDisposed();
		// GetCounter falls back to NullChannel.Instance when the chosen layer has no counter.
		return await GetCounter().CountAsync().ConfigureAwait(false);
	}

	System.Threading.Tasks.Task<Maybe< Rebex.Security.Certificates.CertificateChain>> ICertificateReceiver.GetCertificateChainAsync()
	{
		ThrowIfDisposed();
		return connection.GetCertificateChainAsync();
	}

	public async System.Threading.Tasks.Task<ByteSegment<ResumableSession>> ReceiveRecords()
	{
		ThrowIfDisposed();
		await connection.Closing.ConfigureAwait(false);
		return await connection.ReceiveRecords().ConfigureAwait(false);
	}

	public async System.Threading.Tasks.Task<Maybe< Rebex.Net.TlsCipher>> GetNegotiatedCipherAsync()
	{
		ThrowIfDisposed();
		await connection.Closing.ConfigureAwait(false);
		return await connection.GetNegotiatedCipherAsync().ConfigureAwait(false);
	}

	public int ChannelId
	{
		get
		{
			ThrowIfDisposed();
			return channelId;
		}
	}

	public System.Threading.Tasks.Task<ChannelBase> LowerLayerTask
	{
		get
		{
			ThrowIfDisposed();
			return lowerLayerTask;
		}
	}

	public System.Threading.Tasks.Task HandshakeCompletion
	{
		get
		{
			ThrowIfDisposed();
			return connection.Closing;
		}
	}

	public System.Threading.Tasks.Task<CertificateProfile> SessionInfo
	{
		get
		{
			ThrowIfDisposed();
			return connection.ReadCertificates();
		}
	}

	Maybe< Rebex.Net.ISocket> ISocketHolder.SocketSource
	{
		get
		{
			ThrowIfDisposed();
			Maybe<ISocketHolder> holder = GetSocketHolder();
			// None when the lower channel is not an ISocketHolder; otherwise the holder's own
			// Maybe, flattened so no nested Maybe is returned.
			return MaybeExtensions.Flatten<Rebex.Net.ISocket>(MaybeExtensions.Select<ISocketHolder, Maybe<Rebex.Net.ISocket>>(holder, h => h.SocketSource));
		}
	}

	Maybe< System.Net.Sockets.Socket> ISocketHolder.NetSocketSource
	{
		get
		{
			ThrowIfDisposed();
			Maybe<ISocketHolder> holder = GetSocketHolder();
			return MaybeExtensions.Flatten<System.Net.Sockets.Socket>(MaybeExtensions.Select<ISocketHolder, Maybe<System.Net.Sockets.Socket>>(holder, h => h.NetSocketSource));
		}
	}

	protected void ThrowIfDisposed()
	{
		if (disposed)
		{
			// Passes the runtime type, so a subclass is reported under its own name.
			TlsThrowHelper.ThrowDisposed(GetType());
		}
	}

	private static int NextChannelId()
	{
		return System.Threading.Interlocked.Increment(ref channelCounter);
	}

	private void InitializeLayers(ChannelBase channel)
	{
		// Reads the ChannelId property, which checks disposed; during construction disposed is
		// false, so the check passes.
		DuplexChannel created = connectionFactory.CreateTlsChannel(channel, ChannelId, logSink, settings);
		duplexChannel = created;
		sender = duplexChannel.Sender;
		receiver = duplexChannel.Receiver;
		connection = duplexChannel.HandshakeController;
	}

	private Maybe<ISocketHolder> GetSocketHolder()
	{
		ISocketHolder holder = lowerLayer as ISocketHolder;
		if (!(holder != null))
		{
			return Maybe<ISocketHolder>.None;
		}
		return MaybeFactory.Some<ISocketHolder>(holder);
	}

	private IAsyncCounter GetCounter()
	{
		// Before the handshake task completes, counts come from the lower channel; afterwards they
		// come from the receiver.
		if (!HandshakeCompletion.IsCompleted)
		{
			return lowerLayerCounter.Invoke().ValueOr(NullChannel.Instance);
		}
		return receiverCounter.Invoke().ValueOr(NullChannel.Instance);
	}

	private Maybe<IAsyncCounter> GetLowerLayerCounter()
	{
		IAsyncCounter counter = lowerLayer as IAsyncCounter;
		if (!(counter != null))
		{
			return Maybe<IAsyncCounter>.None;
		}
		return MaybeFactory.Some<IAsyncCounter>(counter);
	}

	private Maybe<IAsyncCounter> GetReceiverCounter()
	{
		IAsyncCounter counter = receiver as IAsyncCounter;
		if (!(counter != null))
		{
			return Maybe<IAsyncCounter>.None;
		}
		return MaybeFactory.Some<IAsyncCounter>(counter);
	}

	private async System.Threading.Tasks.Task CloseLowerLayerAsync()
	{
		ChannelBase channel = await LowerLayerTask.ConfigureAwait(false);
		await channel.CloseAsync().ConfigureAwait(false);
	}

	private async System.Threading.Tasks.Task DisposeLowerLayerAsync()
	{
		logSink.Write(Rebex.LogLevel.Verbose, "TLS", "Tls13Channel - Disposing LowerLayer.");
		ChannelBase channel = await LowerLayerTask.ConfigureAwait(false);
		// Flushes rather than closes the lower channel; when called from FlushAsync, CloseAsync
		// has already closed it.
		await channel.FlushAsync().ConfigureAwait(false);
	}
}

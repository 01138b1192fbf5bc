using System;
using Rebex;
using Rebex.Net;

/// <summary>
/// Holds the lower layer state of a STARTTLS connection.
/// </summary>
/// <exclude />
internal class TlsTransportContext {
	
	
	/// <summary>
	/// Gets the lower layer channel of STARTTLS channels, which holds the old
	/// insecure socket.
	/// </summary>
	/// <exclude />
	/// <value>The lower layer channel.</value>
	public ChannelBase LowerLayerChannel {
		get {
			return this.lowerLayerChannel;
		}
		private set {
			this.lowerLayerChannel = value;
		}
	}
	
	
	/// <summary>
	/// Gets the plain socket, that is used for all communication in a STARTTLS connection.
	/// </summary>
	/// <exclude />
	/// <value>The plain socket.</value>
	public ISocket Socket {
		get {
			return this.socket;
		}
		private set {
			this.socket = value;
		}
	}
	
	
	/// <summary>
	/// Gets the old TLS socket of the STARTTLS connection.
	/// </summary>
	/// <exclude />
	/// <value>The active TLS socket.</value>
	public TlsSocket OldTlsSocket {
		get {
			return this.oldTlsSocket;
		}
		private set {
			this.oldTlsSocket = value;
		}
	}
	
	
	/// <summary>
	/// Gets the entry nodes factory for the lower layer.
	/// </summary>
	/// <exclude />
	/// <value>The entry nodes factory.</value>
	public IConnectionFactory EntryNodesFactory {
		get {
			return this.entryNodesFactory;
		}
		private set {
			this.entryNodesFactory = value;
		}
	}
	
	#region Constructors
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="TlsTransportContext"/> class.
	/// </summary>
	/// <param name="lowerLayerChannel">The lower layer channel.</param>
	/// <param name="socket">The plain socket.</param>
	/// <param name="oldTlsSocket">The old TLS socket of the STARTTLS connection.</param>
	/// <param name="entryNodesFactory">The entry nodes factory for the lower layer.</param>
	/// <exception cref="ArgumentNullException"><paramref name="lowerLayerChannel"/> or <paramref name="socket"/>
	/// or <paramref name="oldTlsSocket"/> or <paramref name="entryNodesFactory"/> is null.</exception>
	public TlsTransportContext(ChannelBase lowerLayerChannel, ISocket socket, TlsSocket oldTlsSocket, IConnectionFactory entryNodesFactory) {
		if (lowerLayerChannel == null) {
			throw new ArgumentNullException("lowerLayerChannel");
		}
		
		if (socket == null) {
			throw new ArgumentNullException("socket");
		}
		
		if (oldTlsSocket == null) {
			throw new ArgumentNullException("oldTlsSocket");
		}
		
		if (entryNodesFactory == null) {
			throw new ArgumentNullException("entryNodesFactory");
		}
		this.LowerLayerChannel = lowerLayerChannel;
		this.Socket = socket;
		this.OldTlsSocket = oldTlsSocket;
		this.EntryNodesFactory = entryNodesFactory;
	}
	
	#endregion
	
	#region Private Fields
	
	private ChannelBase lowerLayerChannel;
	
	private ISocket socket;
	
	private TlsSocket oldTlsSocket;
	
	private IConnectionFactory entryNodesFactory;
	#endregion
}

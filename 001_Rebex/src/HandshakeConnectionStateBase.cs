/*
 * Holds the shared state of one step in a TLS 1.3 handshake state machine and routes each incoming
 * handshake message to a per-type handler that concrete states override. Each public
 * ProcessMessage or Find call checks disposal and null, then runs the matching BuildResult through
 * AsyncHelper.squo with a mapping from an exception to an internal-error result. A state built
 * from a reference state takes over that state's message queue, child stack and key dictionary,
 * and keeps the reference as its ChildList. Disposal therefore runs from the newest state back to
 * the one that allocated these collections. Handshake messages are queued, and non-synthetic ones
 * feed the transcript hash until two ServerHello messages have been seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal abstract class HandshakeConnectionStateBase : IMessageTree, IDisposable, IEquatable<HandshakeConnectionStateBase>
{
	private const string UNEXPECTED_EXTENSION_COUNT_MESSAGE_FORMAT = "Unexpected number of extensions {0}. Expected 1 instance.";

	#region fields

	/// <summary>
	/// RECORDS_COUNT_BEFORE_DETERMINING_TLS13_INTERNAL is the number of ServerHello messages after
	/// which transcript hashing stops.
	/// </summary>
	public const int RECORDS_COUNT_BEFORE_DETERMINING_TLS13 = 1;
	private const int RECORDS_COUNT_BEFORE_DETERMINING_TLS13_INTERNAL = 2;

	private readonly VerificationMode verification;
	private readonly ISessionTable stateFactory;
	private readonly CipherSuite serializer;
	private readonly CertificateProfile owner;
	private bool isDisposed;
	/// <summary>
	/// Counts ServerHello messages hashed so far. At 2, IsTranscriptComplete is true and
	/// ProcessHandshakeMessage no longer updates the hash.
	/// </summary>
	private int tls13DeterminationServerMessagesCounter;
	private Maybe<IHashContext> hashService;
	/// <summary>
	/// A stack of every state in the chain, shared by the whole chain. Each constructor pushes its
	/// own state, so the newest state is on top.
	/// </summary>
	private Stack<IMessageTree> children;
	private Maybe<CipherSuiteDescriptor> keySchedule;
	private ILogSink logger;
	private Queue<HandshakeMessage> queuedHandshakeMessages;
	/// <summary>
	/// Holds the state this one was built from, or None for the first state. Dispose(bool) uses it
	/// to decide whether to dispose the reference or the owned collections.
	/// </summary>
	private Maybe<IMessageTree> childList;
	private long length;
	/// <summary>
	/// The dictionary instance is shared along the chain, so removing or adding a key here is seen
	/// by every linked state.
	/// </summary>
	private IDictionary<KeyKind, CipherSuiteDescriptor> keys;
	private SyncList<PskTicketWithKeySchedule> alerts;
	private Maybe<PskTicketWithKeySchedule> pendingAlert;
	private bool hasHashService;
	#endregion

	#region constructors and destructors

	/// <summary>
	/// Builds a follow-on state that inherits verification mode, hash context and length from the
	/// reference. Because the length is inherited, Length can be set later only if the reference
	/// still held -1.
	/// </summary>
	protected HandshakeConnectionStateBase(ISessionTable stateFactory, CipherSuite serializer, HandshakeConnectionStateBase reference, CertificateProfile owner)
		: this(stateFactory, serializer, reference.Verification, owner, reference.HashService, reference.Length, reference)
	{
		isDisposed = false;
	}

	/// <summary>
	/// Common constructor. Default enum values for verification and owner are rejected, so both
	/// must be set to a real member.
	/// </summary>
	private HandshakeConnectionStateBase(ISessionTable stateFactory, CipherSuite serializer, VerificationMode verification, CertificateProfile owner, Maybe<IHashContext> hashService, long length, Maybe<HandshakeConnectionStateBase> reference)
	{
		if (stateFactory == null)
		{
			throw new ArgumentNullException("handshakeConnectionStateFactory");
		}

		if (serializer == null)
		{
			throw new ArgumentNullException("messageSerializer");
		}

		if (verification == default(VerificationMode))
		{
			throw new ArgumentException("endPointRole");
		}

		if (owner == default(CertificateProfile))
		{
			throw new ArgumentException("state");
		}

		if (hashService == null)
		{
			throw new ArgumentNullException("hashService");
		}

		this.stateFactory = stateFactory;
		this.serializer = serializer;
		this.verification = verification;
		this.owner = owner;
		this.hashService = hashService;
		// The flag is cached at construction so that Dispose(bool) can check for a hash without
		// matching on the Maybe again.
		hasHashService = hashService.Match(hash => true, () => false);
		// With a reference, its collections are adopted. Without one, fresh empty collections are
		// created. This must run before the Push below, because children is still null until then.
		reference.Switch(CopyStateFrom, InitializeEmptyState);
		children.Push(this);
		this.length = length;
	}

	protected HandshakeConnectionStateBase(ISessionTable stateFactory, CipherSuite serializer, VerificationMode verification, CertificateProfile owner, long length, Maybe<IHashContext> hashService)
		: this(stateFactory, serializer, verification, owner, hashService, length, Maybe<HandshakeConnectionStateBase>.None)
	{
	}
	#endregion

	#region properties

	public Maybe<IHashContext> HashService
	{
		get
		{
			ThrowIfDisposed();
			return hashService;
		}

		protected set
		{
			ThrowIfDisposed();
			// A newly assigned hash context is first brought up to date by replaying the queued
			// transcript messages, so it sees the same bytes as if it had been present from the
			// start.
			hashService = MaybeExtensions.Map(value, ReplayTranscript);
			hasHashService = value.HasValue;
		}
	}

	public ILogSink Logger
	{
		get
		{
			ThrowIfDisposed();
			// Falls back to the no-op writer, so callers never get null even if no logger was
			// assigned.
			return logger ?? NullLogWriter.Instance;
		}

		internal set
		{
			ThrowIfDisposed();
			logger = value;
		}
	}

	protected ISessionTable StateFactory
	{
		get
		{
			ThrowIfDisposed();
			return stateFactory;
		}
	}

	public SyncList<PskTicketWithKeySchedule> Alerts
	{
		get
		{
			ThrowIfDisposed();
			return alerts;
		}
	}
	#endregion

	public Tls13Result<StateTransition> Find(ClientStartHandshakeMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		// Every handler entry point follows this pattern. Disposal and null are checked eagerly
		// and thrown, while failures inside BuildResult are turned into a Tls13Error result
		// through the mapping passed to squo.
		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(KeyUpdateMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(CertificateRequestMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(CertificateMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(CertificateVerifyMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(ServerHelloMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(EncryptedExtensionsMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(FinishedMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(NewSessionTicketMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(ClientHelloMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(EndOfEarlyDataMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public Tls13Result<StateTransition> ProcessMessage(ClientDisconnectedMessage message)
	{
		ThrowIfDisposed();

		if (message == null)
		{
			throw new ArgumentNullException("message");
		}

		return AsyncHelper.squo<Tls13Result<StateTransition>>(() => BuildResult(message), exception => Tls13Error.InternalErrorFromException(exception));
	}

	public virtual Maybe<CipherSuiteDescriptor> GetKeys(KeyKind kind)
	{
		ThrowIfDisposed();
		// Returns None when no descriptor is stored for the kind.
		return DictionaryHelper.GetValueOrNone(keys, kind);
	}

	/// <summary>
	/// Hands the descriptor over to the caller by removing it from the shared dictionary. It is not
	/// disposed here, so the caller is then responsible for it.
	/// </summary>
	public virtual Maybe<CipherSuiteDescriptor> GetSecrets(KeyKind kind)
	{
		ThrowIfDisposed();
		Maybe<CipherSuiteDescriptor> result = GetKeys(kind);
		keys.Remove(kind);
		return result;
	}

	/// <summary>
	/// Disposes every stored descriptor and empties the shared dictionary. Assigning an empty
	/// KeySchedule afterwards only clears the field, because the setter's None branch does nothing.
	/// </summary>
	public void Reset()
	{
		ThrowIfDisposed();
		ArrayUtils.ForEach(keys, pair => pair.Value.Dispose());
		keys.Clear();
		KeySchedule = new Maybe<CipherSuiteDescriptor>();
	}

	/// <summary>
	/// Idempotent. An exception thrown while disposing is logged and not rethrown, and the finally
	/// block always marks the object disposed and drops the logger.
	/// </summary>
	public void Dispose()
	{
		if (isDisposed)
		{
			return;
		}

		try
		{
			Dispose(true);
		}
		catch (Exception e)
		{
			ILogSink log = logger ?? NullLogWriter.Instance;
			LogHelper.Write(log, default(LogLevel), "TLS", "HandshakeConnectionState - Exception while disposing: {0}", e);
		}
		finally
		{
			logger = null;
			isDisposed = true;
		}
	}

	public bool Equals(HandshakeConnectionStateBase other)
	{
		ThrowIfDisposed();

		if (ReferenceEquals(null, other))
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		// Identity is the owner profile plus the length. Two distinct states with the same profile
		// and length compare equal.
		return owner == other.owner && length == other.length;
	}

	#region properties

	public Maybe<CipherSuiteDescriptor> KeySchedule
	{
		get
		{
			ThrowIfDisposed();
			return keySchedule;
		}

		protected set
		{
			ThrowIfDisposed();
			keySchedule = value;
			// For a descriptor, any existing entry under the same Transform is first taken out
			// through GetSecrets (without disposing it), so the Add that follows cannot hit a
			// duplicate key.
			keySchedule.Switch(
				descriptor =>
				{
					GetSecrets(descriptor.Transform);
					keys.Add(descriptor.Transform, descriptor);
				},
				() => { });
		}
	}

	public long Length
	{
		get
		{
			ThrowIfDisposed();
			return length;
		}

		// Write-once: allowed only while length is still -1, and only with a non-negative value.
		// For example, after Length = 0, a second assignment throws InvalidOperationException.
		protected set
		{
			ThrowIfDisposed();

			if (length != -1L)
			{
				throw new InvalidOperationException();
			}

			if (value < 0L)
			{
				throw new ArgumentException("value");
			}

			length = value;
		}
	}

	public IEnumerable<IMessageTree> Children
	{
		get
		{
			ThrowIfDisposed();
			return children;
		}
	}

	public Maybe<IMessageTree> ChildList
	{
		get
		{
			ThrowIfDisposed();
			return childList;
		}
	}

	public IEnumerable<HandshakeMessage> Extensions
	{
		get
		{
			ThrowIfDisposed();
			// Exposes the queue of every handshake message processed along the chain, both real
			// and synthetic, in arrival order.
			return queuedHandshakeMessages;
		}
	}

	public VerificationMode Verification
	{
		get
		{
			ThrowIfDisposed();
			return verification;
		}
	}

	public CertificateProfile Owner
	{
		get
		{
			ThrowIfDisposed();
			return owner;
		}
	}

	public CipherSuite Serializer
	{
		get
		{
			ThrowIfDisposed();
			return serializer;
		}
	}

	public Maybe<PskTicketWithKeySchedule> PendingAlert
	{
		get
		{
			ThrowIfDisposed();
			return pendingAlert;
		}

		set
		{
			ThrowIfDisposed();
			pendingAlert = value;
		}
	}

	public virtual IEnumerable<T> GetMessagesOfType<T>() where T : HandshakeMessage
	{
		return queuedHandshakeMessages.OfType<T>();
	}

	/// <summary>
	/// SingleOrDefault throws if more than one message of type T is queued, so callers rely on at
	/// most one such message.
	/// </summary>
	public virtual Maybe<T> GetSingleMessageOfType<T>() where T : HandshakeMessage
	{
		return queuedHandshakeMessages.OfType<T>().SingleOrDefault();
	}
	#endregion

	public override bool Equals(object obj)
	{
		ThrowIfDisposed();

		if (ReferenceEquals(null, obj))
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// Requires the exact same runtime type, so two subclasses with equal owner and length are
		// still unequal through this overload.
		return obj.GetType() == GetType() && Equals((HandshakeConnectionStateBase) obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			// Combines owner and length, the same fields Equals compares. unchecked lets the
			// multiplication wrap instead of throwing on overflow.
			return ((int) owner * 397) ^ length.GetHashCode();
		}
	}

	public override string ToString()
	{
		return string.Format("StateId: {0}", owner);
	}

	public virtual Tls13Result<Unit> ProcessHandshakeMessage(HandshakeMessage message)
	{
		if (message == null)
		{
			throw new ArgumentNullException("handshakeMessage");
		}

		// Synthetic messages are queued but never hashed.
		if (!message.IsSynthetic)
		{
			if (!IsTranscriptComplete())
			{
				// The message is hashed before the counter is raised, so the second ServerHello is
				// still included. For example, ServerHello #1 is hashed and the count becomes 1,
				// ServerHello #2 is hashed and the count becomes 2, and later messages are only
				// queued.
				hashService.Switch(hash => hash.Update(message.Encoded), () => { });
				if (message.Header.MessageType == ContentType.ServerHello)
				{
					++tls13DeterminationServerMessagesCounter;
				}
			}
		}

		queuedHandshakeMessages.Enqueue(message);
		return Unit.Default;
	}

	public virtual Tls13Result<HandshakeMessage> SerializeMessage(HandshakeMessage message)
	{
		// The serialized bytes are written into the message passed in, and that same instance is
		// returned.
		ByteSegment<byte> body = Serializer.Serialize(message);
		message.Body = body;
		return message;
	}

	protected virtual void ThrowIfDisposed()
	{
		if (isDisposed)
		{
			TlsThrowHelper.ThrowDisposed(GetType());
		}
	}

	protected virtual Tls13Result<StateTransition> BuildResult(ClientDisconnectedMessage message)
	{
		StateTransition result;
		// A disconnect moves any state to Profile9 through the state factory. A state already in
		// Profile9 returns itself, so repeated disconnects do not create new states.
		if (Owner != CertificateProfile.Profile9)
		{
			result = new StateTransition(StateFactory.AttachSession(this, CertificateProfile.Profile9));
		}
		else
		{
			result = new StateTransition(this);
		}

		return result;
	}

	/// <summary>
	/// Default handlers reject the message as unexpected. Concrete states override only the
	/// messages they accept.
	/// </summary>
	protected virtual Tls13Result<StateTransition> BuildResult(CertificateRequestMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(CertificateMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(CertificateVerifyMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(ServerHelloMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(FinishedMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(NewSessionTicketMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(ClientHelloMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(EndOfEarlyDataMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(ClientStartHandshakeMessage message)
	{
		// A start-handshake request reaching a state that does not handle it is reported as an
		// internal error with no exception attached.
		return Tls13Error.InternalErrorFromException(Maybe<Exception>.None);
	}

	protected virtual Tls13Result<StateTransition> BuildResult(KeyUpdateMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	protected virtual Tls13Result<StateTransition> BuildResult(EncryptedExtensionsMessage message)
	{
		return Tls13Error.UnexpectedMessageWithMessage(TlsValueHelper.GetHandshakeTypeName(message.Header.MessageType));
	}

	/// <summary>
	/// Validates received extensions against the requested ones. Example: with requested {A, B},
	/// received {A, A} fails with IllegalParameter naming A, and received {A, C} fails with
	/// UnsupportedExtension naming C. An empty received list passes.
	/// </summary>
	protected Tls13Result<Unit> CheckMessageExtensions(ByteSegment<Extension> requestedExtensions, ByteSegment<Extension> receivedExtensions)
	{
		// Duplicates are checked first, so a list that is both duplicated and unrequested is
		// reported as a duplicate.
		IEnumerable<IGrouping<ExtensionType, Extension>> grouped = receivedExtensions.GroupBy(extension => extension.Type);
		IGrouping<ExtensionType, Extension>[] groups = grouped as IGrouping<ExtensionType, Extension>[] ?? grouped.ToArray();

		if (groups.Any(group => group.Count() > 1))
		{
			IGrouping<ExtensionType, Extension> duplicate = groups.First(group => group.Count() > 1);
			string message = "HandshakeConnectionStateBase/CheckMessageExtensions - " + string.Format(UNEXPECTED_EXTENSION_COUNT_MESSAGE_FORMAT, TlsValueHelper.GetExtensionName(duplicate.Key));
			return Tls13Error.IllegalParameterWithMessage(message);
		}

		ExtensionType[] unexpectedTypes = receivedExtensions.Select(extension => extension.Type)
			.Except(requestedExtensions.Select(extension => extension.Type))
			.ToArray();

		if (!unexpectedTypes.Any())
		{
			return Unit.Default;
		}

		return Tls13Error.UnsupportedExtensionWithMessage(TlsValueHelper.GetExtensionName(unexpectedTypes.First()));
	}

	/// <summary>
	/// Prefers the certificate validator from the queued ClientStartHandshakeMessage settings and
	/// falls back to the one passed in. This relies on exactly one such message being queued.
	/// </summary>
	protected ICertificateValidator ApplyExtensionPolicy(ICertificateValidator validator)
	{
		ClientStartHandshakeMessage startMessage = GetSingleMessageOfType<ClientStartHandshakeMessage>().Value;
		HandshakeSettings settings = startMessage.Settings;
		ICertificateValidator result = settings.Certificates.ValueOr(validator);
		return result;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!disposing)
		{
			return;
		}

		// The hash is disposed only if one was present when it was last assigned.
		if (hasHashService)
		{
			hashService.Switch(hash => hash.Dispose(), () => { });
		}

		// A state built from a reference disposes that reference, which continues down the chain.
		// Only the first state, with no reference, disposes the shared keys and messages, so they
		// are released once.
		childList.Switch(child => child.Dispose(), DisposeOwnedState);
	}

	#region methods

	/// <summary>
	/// Yields the non-synthetic queued messages up to and including the second ServerHello. The
	/// counter is written only when the queue runs out before that limit, because yield break skips
	/// the final assignment.
	/// </summary>
	private IEnumerable<HandshakeMessage> GetTranscriptMessages()
	{
		int messageCount = 0;

		foreach (HandshakeMessage message in Extensions)
		{
			if (!message.IsSynthetic)
			{
				yield return message;
			}

			if (message.Header.MessageType == ContentType.ServerHello)
			{
				++messageCount;
			}

			// After the second ServerHello, enumeration stops even if more messages are queued,
			// matching where live hashing stops.
			if (messageCount == RECORDS_COUNT_BEFORE_DETERMINING_TLS13_INTERNAL)
			{
				yield break;
			}
		}

		tls13DeterminationServerMessagesCounter = messageCount;
	}

	private bool IsTranscriptComplete()
	{
		return tls13DeterminationServerMessagesCounter == RECORDS_COUNT_BEFORE_DETERMINING_TLS13_INTERNAL;
	}

	private void CopyStateFrom(HandshakeConnectionStateBase reference)
	{
		// Keeping the reference as ChildList is what makes Dispose forward to it instead of
		// releasing the shared collections.
		childList = reference;
		queuedHandshakeMessages = reference.queuedHandshakeMessages;
		children = reference.children;
		keySchedule = reference.KeySchedule;
		tls13DeterminationServerMessagesCounter = reference.tls13DeterminationServerMessagesCounter;
		keys = reference.keys;
		// Reads through the property, so a reference with no logger passes on the no-op writer
		// rather than null.
		logger = reference.Logger;
		alerts = reference.alerts;
		PendingAlert = reference.PendingAlert;
	}

	private void InitializeEmptyState()
	{
		queuedHandshakeMessages = new Queue<HandshakeMessage>();
		childList = MaybeFactory.None<IMessageTree>();
		children = new Stack<IMessageTree>();
		keySchedule = new Maybe<CipherSuiteDescriptor>();
		tls13DeterminationServerMessagesCounter = 0;
		keys = new Dictionary<KeyKind, CipherSuiteDescriptor>();
		alerts = new SyncList<PskTicketWithKeySchedule>();
		PendingAlert = Maybe<PskTicketWithKeySchedule>.None;
	}

	/// <summary>
	/// Feeds each transcript message's encoded bytes into the given context in queue order and
	/// returns that same context.
	/// </summary>
	private IHashContext ReplayTranscript(IHashContext hash)
	{
		return GetTranscriptMessages().Aggregate(hash, (current, message) =>
		{
			current.Update(message.Encoded);
			return current;
		});
	}

	/// <summary>
	/// Releases the collections owned by the first state in the chain: it empties the key
	/// dictionary, then disposes and removes every queued handshake message.
	/// </summary>
	private void DisposeOwnedState()
	{
		ArrayUtils.ForEach(keys.Values, descriptor => descriptor.Clone().Dispose());
		keys.Clear();
		ArrayUtils.ForEach(queuedHandshakeMessages, message => message.Dispose());
		queuedHandshakeMessages.Clear();
	}
	#endregion
}

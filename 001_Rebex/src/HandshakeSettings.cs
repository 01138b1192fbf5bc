using System;
using System.Linq;

/// <summary>
/// Serves as a parameters handler. It defines the parameters which are negotiated during the handshake.
/// </summary>
internal class HandshakeSettings : IDisposable
{
	/// <summary>
	/// Indicates whether the class has been disposed.
	/// </summary>
	private bool _isDisposed;

	/// <summary>
	/// Creates a new <see cref="HandshakeSettings"/> instance.
	/// </summary>
	/// <exception cref="ArgumentException"/>
	public HandshakeSettings(
			ByteSegment<CipherSuite2> cipherSuites,
			ByteSegment<NamedGroup> namedGroups,
			ByteSegment<SignatureScheme> signatureAlgorithms
		)
	{
		if (cipherSuites.IsNull)
			throw new ArgumentException("Collection cannot be empty.", nameof(cipherSuites));

		if (namedGroups.IsNull)
			throw new ArgumentException("Collection cannot be empty.", nameof(namedGroups));

		if (signatureAlgorithms.IsNull)
			throw new ArgumentException("Collection cannot be empty.", nameof(signatureAlgorithms));

		this.cipherSuites = cipherSuites;
		this.namedGroups = namedGroups;

		// make sure to (at least) remove compatibility ffdh groups and keep the other
		if (!FeatureFlags.IsDisabledForLegacy)
		{
			this.namedGroups = (ByteSegment<NamedGroup>)NamedGroupRegistry.WhereEllipticCurve(namedGroups).ToArray();
			// try to spare some CPU cycles and throw exception here if no groups left
			if (this.namedGroups.Count == 0)
				throw new ArgumentException("NamedGroups collection is empty after removing FFDH groups.");
		}
		this.signatureAlgorithms = signatureAlgorithms;

		this.supportedVersions = (ByteSegment<ProtocolVersion>)new ProtocolVersion[] { ProtocolVersion.Tls13, ProtocolVersion.Tls12 };

		this.enableEarlyData = false;
		this.certificates = Maybe<ICertificateValidator>.None;
		this.enableSessionTickets = true;
		this.requireCookie = false;
		this.enableCompatibilityMode = FeatureFlags.AllowsRenegotiation;
		this.parameters = Maybe<Rebex.Net.TlsParameters>.None;
		this.keyShares = ByteSegment<ResumableSession>.Empty;

		this.pskKeyExchangeModes = (ByteSegment<PskKeyExchangeMode>)new PskKeyExchangeMode[]
		{
			PskKeyExchangeMode.PskKe,
			PskKeyExchangeMode.PskDheKe
		};

		this._isDisposed = false;
	}

	/// <summary>
	/// Gets or sets the name that belongs to the server.
	/// </summary>
	public ServerName2 ServerName
	{
		get { ThrowIfDisposed(); return this.serverName; }
		set { ThrowIfDisposed(); this.serverName = value; }
	}

	/// <summary>
	/// Gets or sets the collection of supported versions of TLS.
	/// </summary>
	public ByteSegment<ProtocolVersion> SupportedVersions
	{
		get { ThrowIfDisposed(); return this.supportedVersions; }
		set { ThrowIfDisposed(); this.supportedVersions = value; }
	}

	/// <summary>
	/// Gets or sets the certificates.
	/// </summary>
	public Maybe<ICertificateValidator> Certificates
	{
		get { ThrowIfDisposed(); return this.certificates; }
		set { ThrowIfDisposed(); this.certificates = value; }
	}

	/// <summary>
	/// Gets or sets the TLS parameters.
	/// </summary>
	public Maybe<Rebex.Net.TlsParameters> Parameters
	{
		get { ThrowIfDisposed(); return this.parameters; }
		set { ThrowIfDisposed(); this.parameters = value; }
	}

	/// <summary>
	/// Gets a collection of all supported cipher suites.
	/// </summary>
	public ByteSegment<CipherSuite2> CipherSuites
	{
		get { ThrowIfDisposed(); return this.cipherSuites; }
	}

	/// <summary>
	/// Gets a collection of all supported Supported Groups.
	/// </summary>
	public ByteSegment<NamedGroup> NamedGroups
	{
		get { ThrowIfDisposed(); return this.namedGroups; }
	}

	/// <summary>
	/// Gets a collection of all supported Signature Algorithms.
	/// </summary>
	public ByteSegment<SignatureScheme> SignatureAlgorithms
	{
		get { ThrowIfDisposed(); return this.signatureAlgorithms; }
	}

	public bool EnableEarlyData
	{
		get { ThrowIfDisposed(); return this.enableEarlyData; }
		set { ThrowIfDisposed(); this.enableEarlyData = value; }
	}

	public bool EnableSessionTickets
	{
		get { ThrowIfDisposed(); return this.enableSessionTickets; }
		set { ThrowIfDisposed(); this.enableSessionTickets = value; }
	}

	public bool RequireCookie
	{
		get { ThrowIfDisposed(); return this.requireCookie; }
		set { ThrowIfDisposed(); this.requireCookie = value; }
	}

	public bool EnableCompatibilityMode
	{
		get { ThrowIfDisposed(); return this.enableCompatibilityMode; }
		set { ThrowIfDisposed(); this.enableCompatibilityMode = value; }
	}

	public ByteSegment<ResumableSession> KeyShares
	{
		get { ThrowIfDisposed(); return this.keyShares; }
		set { ThrowIfDisposed(); this.keyShares = value; }
	}

	/// <summary>
	/// Gets or sets the collection of modes for KeyExchange.
	/// </summary>
	public ByteSegment<PskKeyExchangeMode> PskKeyExchangeModes
	{
		get { ThrowIfDisposed(); return this.pskKeyExchangeModes; }
		set { ThrowIfDisposed(); this.pskKeyExchangeModes = value; }
	}

	/// <inheritdoc cref="IDisposable.Dispose"/>
	public void Dispose()
	{
		if (this._isDisposed)
			return;

		Dispose(true);
		this._isDisposed = true;
	}

	/// <summary>
	/// Releases the resources used by this <see cref="HandshakeSettings"/> instance,
	/// specifying whether to dispose managed resources.
	/// </summary>
	/// <param name="disposing"><b>true</b> to dispose managed resources; <b>false</b> to dispose unmanaged resources only.</param>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposing)
			return;
		this.Certificates.Switch(validator => validator.Dispose(), () => { });
	}
	#region Methods helpers

	/// <summary>
	/// Validates this instance. Throws an exception if this instance is disposed.
	/// </summary>
	protected virtual void ThrowIfDisposed()
	{
		if (this._isDisposed)
		{
			TlsThrowHelper.ThrowDisposed(this.GetType());
		}
	}
	#endregion
	#region Variables

	private ServerName2 serverName;
	private ByteSegment<ProtocolVersion> supportedVersions;
	private Maybe<ICertificateValidator> certificates;
	private readonly ByteSegment<CipherSuite2> cipherSuites;
	private readonly ByteSegment<NamedGroup> namedGroups;
	private readonly ByteSegment<SignatureScheme> signatureAlgorithms;
	private bool enableEarlyData;
	private bool enableSessionTickets;
	private bool requireCookie;
	private bool enableCompatibilityMode;
	private Maybe<Rebex.Net.TlsParameters> parameters;
	private ByteSegment<ResumableSession> keyShares;
	private ByteSegment<PskKeyExchangeMode> pskKeyExchangeModes;
	#endregion

}

/*
 * Holds one combination of cipher suite, protocol, TLS version and an enabled flag. All four
 * values are set once by the constructor through private setters and can only be read afterwards.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Rebex.Net;

/// <summary>
/// Holds the parameters of a TLS connection.
/// </summary>
internal class TlsConnectionInfo
{
    /// <summary>
    /// Copies the arguments as given, with no validation. The protocolVersion argument becomes
    /// Protocol, while tlsVersion becomes Version.
    /// </summary>
    public TlsConnectionInfo(TlsCipherSuite cipherSuite, TlsProtocol protocolVersion, TlsVersion tlsVersion, bool isEnabled)
    {
        this.CipherSuite = cipherSuite;
        this.Protocol = protocolVersion;
        this.Version = tlsVersion;
        this.IsEnabled = isEnabled;
    }

    #region fields

    #region public

    #region CipherSuite
    TlsCipherSuite cipherSuite;

    public TlsCipherSuite CipherSuite
    {
        get { return this.cipherSuite; }
        private set { this.cipherSuite = value; }
    }
    #endregion

    #region Protocol
    TlsProtocol protocolVersion;

    public TlsProtocol Protocol
    {
        get { return this.protocolVersion; }
        private set { this.protocolVersion = value; }
    }
    #endregion

    #region Version
    TlsVersion tlsVersion;

    public TlsVersion Version
    {
        get { return this.tlsVersion; }
        private set { this.tlsVersion = value; }
    }
    #endregion

    #region IsEnabled
    bool isEnabled;

    public bool IsEnabled
    {
        get { return this.isEnabled; }
        private set { this.isEnabled = value; }
    }
    #endregion // IsEnabled

    #endregion // public

    #endregion // fields

}

/*
 * Checks a named group against a fixed list of eight supported groups and wraps a caller's private
 * key in an AsymmetricKeyAgreement for it. The group is only validated and is not passed on, so
 * matching the key to the group is left to the caller. The returned agreement owns the key and
 * disposes it with itself.
 */
using System;
using System.Collections.Generic;
using Rebex.Security.Cryptography;

internal class KeyExchangeFactory : IKeyExchange, IDisposable {
    private const string UnsupportedGroupMessage = "Unsupported named group ('{0}').";
    private List<NamedGroup> supportedGroups;
    private bool disposed;

    public KeyExchangeFactory() {
        InitializeGroups();
        disposed = false;
    }

    public IKeyDerivation ComputeSecret(NamedGroup group, AsymmetricKeyAlgorithm privateKey) {
        ThrowIfDisposed();
        // The group is checked before the key, so an unsupported group combined with a null key
        // reports the group error.
        if (!IsSupported(group)) {
            object[] args = new object[1];
            args[0] = TlsValueHelper.GetNamedGroupDescription(group);
            throw new ArgumentException(StringFormatter.Format(UnsupportedGroupMessage, args));
        }
        if (privateKey == null) {
            throw new ArgumentNullException("privateKey");
        }
        return new AsymmetricKeyAgreement(privateKey);
    }

    public bool IsSupported(NamedGroup group) {
        ThrowIfDisposed();
        return supportedGroups.Contains(group);
    }

    public void Dispose() {
        if (disposed) {
            return;
        }
        ReleaseGroups(true);
        disposed = true;
    }

    protected void ReleaseGroups(bool disposing) {
        if (disposing) {
            supportedGroups.Clear();
        }
    }

    protected virtual void ThrowIfDisposed() {
        if (disposed) {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }

    /// <summary>
    /// The list holds three NIST curves, four FFDHE groups and X25519. List order does not matter,
    /// since only Contains is used.
    /// </summary>
    private void InitializeGroups() {
        List<NamedGroup> list = new List<NamedGroup>();
        list.Add(NamedGroup.Secp256r1);
        list.Add(NamedGroup.Secp384r1);
        list.Add(NamedGroup.Secp521r1);
        list.Add(NamedGroup.Ffdhe2048);
        list.Add(NamedGroup.Ffdhe3072);
        list.Add(NamedGroup.Ffdhe4096);
        list.Add(NamedGroup.Ffdhe6144);
        list.Add(NamedGroup.X25519);
        supportedGroups = list;
    }
}

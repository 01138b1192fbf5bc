/*
 * A synthetic message with no body that starts a client handshake. It carries the handshake
 * settings and a table of key-share handles keyed by named group. The message owns both the
 * handles and the settings, so disposing it disposes every stored handle and the settings. Unlike
 * the other messages, its processing calls the message tree's Find rather than ProcessMessage.
 */
using Rebex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

internal class ClientStartHandshakeMessage : HandshakeMessage
{
    [ReadOnlyField]
    private IDictionary<NamedGroup, ResourceHandle> keyShares;

    [ReadOnlyField]
    private ByteSegment<ushort> supportedGroups;

    private readonly HandshakeSettings settings;

    public ClientStartHandshakeMessage(HandshakeSettings handshakeSettings)
    {
        if (handshakeSettings == null)
        {
            throw new ArgumentNullException("handshakeSettings");
        }

        // settings is assigned first because the next line reads it through the Settings property,
        // which returns the field.
        this.settings = handshakeSettings;
        this.supportedGroups = Settings.CipherSuites.Cast<ushort>().ToArray<ushort>();
        this.keyShares = new Dictionary<NamedGroup, ResourceHandle>();
    }

    public HandshakeSettings Settings
    {
        get
        {
            ThrowIfDisposed();
            return settings;
        }
    }

    public ByteSegment<ushort> SupportedGroups
    {
        get
        {
            ThrowIfDisposed();
            return supportedGroups;
        }
    }

    public override bool IsSynthetic
    {
        get
        {
            ThrowIfDisposed();
            return true;
        }
    }

    public IEnumerable<ResourceHandle> KeyShares
    {
        get
        {
            ThrowIfDisposed();
            return keyShares.Values;
        }
    }

    /// <summary>
    /// Handles are keyed by their GroupId. Adding a second handle for the same group throws
    /// ArgumentException from Dictionary.Add.
    /// </summary>
    public void AddKeyShare(ResourceHandle keysForNamedGroup)
    {
        ThrowIfDisposed();

        if (keysForNamedGroup == null)
        {
            throw new ArgumentNullException("keysForNamedGroup");
        }

        keyShares.Add(keysForNamedGroup.GroupId, keysForNamedGroup);
    }

    /// <summary>
    /// Returns null when no handle exists for the group, since TryGetValue leaves the out value at
    /// its default.
    /// </summary>
    public ResourceHandle GetKeyShare(NamedGroup namedGroup)
    {
        ThrowIfDisposed();

        ResourceHandle keyShare;
        keyShares.TryGetValue(namedGroup, out keyShare);

        return keyShare;
    }

    public bool HasKeyShare(NamedGroup namedGroup)
    {
        ThrowIfDisposed();
        return keyShares.ContainsKey(namedGroup);
    }

    /// <summary>
    /// Each handle is disposed before the table is emptied, so removed shares release their
    /// resources.
    /// </summary>
    public void ClearKeyShares()
    {
        ThrowIfDisposed();

        ICollection<ResourceHandle> keyShareHandles = keyShares.Values;
        ArrayUtils.ForEach<ResourceHandle>(keyShareHandles, handle => handle.Dispose());

        keyShares.Clear();
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "ClientStartHandshake";
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.Find(this);
    }

    protected override int GetBodyLength()
    {
        return 0;
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.Internal1;
    }

    /// <summary>
    /// The base Dispose calls this before it sets its disposed flag, so the disposal check inside
    /// ClearKeyShares still passes here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ClearKeyShares();
            settings.Dispose();
        }
    }
}

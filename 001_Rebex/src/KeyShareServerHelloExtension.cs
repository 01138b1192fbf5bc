/// <summary>
/// Models a key-share extension body that carries exactly one KeyShareEntry. Parse reads the entry
/// from a generic Extension and wraps it through the constructor. ToExtension builds a
/// TypedExtension whose closure later writes a two-byte length prefix followed by the entry. The
/// implicit operators call Parse or ToExtension, so converting an Extension of another type throws
/// InvalidCastException.
/// </summary>
internal struct KeyShareServerHelloExtension : System.IEquatable<KeyShareServerHelloExtension> {
    [Rebex.Utils.ReadOnlyField]
    private bool hasValue;

    [Rebex.Utils.ReadOnlyField]
    private KeyShareEntry serverShare;
    public KeyShareServerHelloExtension(KeyShareEntry serverShare) {
        {
            this = default(KeyShareServerHelloExtension);
        }
        { 
            // An entry that is not present counts as missing and is rejected like a null argument.
            if (!serverShare.IsPresent) {
                throw new System.ArgumentNullException("serverShare");
            }
        }

        this.serverShare = serverShare;

        hasValue = true;
    }

    public bool HasValue {
        get {
            return hasValue;
        }
    }

    public KeyShareEntry ServerShare {
        get {
            return serverShare;
        }
    }

    public static implicit operator KeyShareServerHelloExtension(Extension @extension) {
        return Parse(@extension);
    }

    public static KeyShareServerHelloExtension Parse(Extension extension) {
        if (extension.Type != Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.KeyShare) {
            throw new System.InvalidCastException();
        }

        IBinaryReader reader = new ByteWriter(extension.Data);

        System.UInt16 length;

        // Only a zero prefix is rejected here. KeyShareEntry.Read decides how many bytes the entry
        // takes, and the end-of-data check afterwards refuses anything left over.
        if ((length = reader.ReadUInt16()) == 0) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        KeyShareEntry entry = KeyShareEntry.Read(reader);

        if (!ReaderExtensions.IsAtEnd(reader)) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new KeyShareServerHelloExtension(entry);
    }

    public static implicit operator Extension(KeyShareServerHelloExtension keyShareServerHelloExtension) {
        return keyShareServerHelloExtension.ToExtension();
    }

    public Extension ToExtension() {
        // Refuses a default instance, or one without a present entry, before the length is
        // computed.
        if ((!HasValue) || (!ServerShare.IsPresent)) {
            throw new System.InvalidOperationException("Invalid (uninitialized) extension.");
        }

        KeyShareEntry share = ServerShare;
        // The prefix counts the entry plus two more bytes: an entry whose GetLength returns 36
        // gives a prefix of 38. Unlike the HelloRetryRequest struct, this one also passes
        // ContentType.ServerHello to TypedExtension.
        System.UInt16 serializationLength = (System.UInt16)(share.GetLength() + 2);

        System.Action<ByteWriter> serializeValueAction = (writer) => {
            writer.Write(serializationLength);
            share.WriteTo(writer);
        };

        return new TypedExtension<KeyShareServerHelloExtension>(Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.KeyShare, this, serializeValueAction, ContentType.ServerHello, serializationLength);
    }

    public bool Equals(KeyShareServerHelloExtension other) {
        return (ServerShare.Equals(other.ServerShare));
    }

    public override bool Equals(object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is KeyShareServerHelloExtension) {
            return Equals((KeyShareServerHelloExtension)obj);
        }

        return false;
    }

    public override int GetHashCode() {
        return (ServerShare.GetHashCode());
    }
}

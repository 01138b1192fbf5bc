/// <summary>
/// Represents an extension that carries no data: the struct has no fields, and its wire body is
/// only a zero length prefix. Any two instances are equal, and all share the type's hash code.
/// Parse returns the default instance once the body checks out.
/// </summary>
internal struct PostHandshakeAuthExtension : System.IEquatable<PostHandshakeAuthExtension> {
    public System.Boolean Equals(PostHandshakeAuthExtension other) {
        return true;
    }

    public override System.Boolean Equals(System.Object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is PostHandshakeAuthExtension) {
            return Equals((PostHandshakeAuthExtension)obj);
        }

        return false;
    }

    public override System.Int32 GetHashCode() {
        return GetType().GetHashCode();
    }

    public static implicit operator Extension(PostHandshakeAuthExtension postHandshakeAuthExtension) {
        return postHandshakeAuthExtension.ToExtension();
    }

    public static implicit operator PostHandshakeAuthExtension(Extension @extension) {
        return Parse(@extension);
    }

    public static PostHandshakeAuthExtension Parse(Extension extension) {
        if (extension.Type != Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.PostHandshakeAuth) {
            throw new System.InvalidCastException();
        }

        IBinaryReader reader = new ByteWriter(extension.Data);

        System.UInt16 length;

        // Rejects a non-zero prefix and any bytes after it, so the body must be exactly the empty
        // prefix.
        if (((length = reader.ReadUInt16()) != 0) || (ReaderExtensions.IsAtEnd(reader) == false)) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return default (PostHandshakeAuthExtension);
    }

    public Extension ToExtension() {
        System.Action<ByteWriter> act = (writer) => {
            writer.Write(0);
        };

        // The closure writes the zero prefix, and the length handed to TypedExtension is 0 as
        // well.
        return new TypedExtension<PostHandshakeAuthExtension>(Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.PostHandshakeAuth, this, act, 0);
    }
}

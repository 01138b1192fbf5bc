/*
 * Wraps a dotted OID string together with a friendly name. The string constructor validates input
 * through ContentTypeNode's conversion unless the input is null or empty. ToArray turns the string
 * back into bytes either through ContentTypeNode.tjza or through the Asn1Writer path. Parse goes
 * the other way, decoding DER bytes through ContentTypeNode.tjzc. Strings convert implicitly, and
 * the key codecs rely on this for casts.
 */
using System;

namespace Rebex.Security.Cryptography {
	/// <summary>
	/// Represents an object identifier.
	/// </summary>
	/// <include file="Doc/Include/Security.Cryptography.xml" path="docs/item[@name='objectidentifier']/*"/>
	public sealed class ObjectIdentifier {
		/// <summary>
		/// Null only on instances made by the internal parameterless constructor before
		/// InitializeNames runs; otherwise it holds "" or a string that passed validation.
		/// </summary>
		private string _oid;

		private string _friendlyName;

		/// <summary>
		/// Gets the OID value of the object identifier.
		/// </summary>
		public string Value {
			get {
				return _oid;
			}
		}

		/// <summary>
		/// Leaves both fields null, so Value returns null until InitializeNames is called.
		/// </summary>
		internal ObjectIdentifier() {
		}

		/// <summary>
		/// Creates a new instance of the <see cref="ObjectIdentifier" /> class by copying the
		/// value from the original <see cref="ObjectIdentifier" /> value.
		/// </summary>
		/// <param name="oid">An existing object identifier value that is used to initialize the new instance.</param>
		/// <exception cref="ArgumentNullException"><paramref name="oid"/> is <see langword="null"/>.</exception>
		public ObjectIdentifier(ObjectIdentifier oid) {
			if (oid == null)
				throw new ArgumentNullException("oid");
			// Strings are immutable, so sharing the references gives an independent copy.
			_oid = oid._oid;
			_friendlyName = oid._friendlyName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="ObjectIdentifier" /> class by using the
		/// <see cref="ObjectIdentifier.Value">Object identifier (OID)</see> value.
		/// </summary>
		/// <param name="oid">An object identifier value that is used to initialize the new instance.</param>
		public ObjectIdentifier(string oid)
			: this(oid, null) {
		}

		/// <summary>
		/// Converts a string to an object identifier.
		/// </summary>
		/// <param name="oid">An object identifier value to initialize the new instance.</param>
		/// <exception cref="ArgumentNullException"><paramref name="oid"/> is <see langword="null"/>.</exception>
		public static implicit operator ObjectIdentifier(string oid) {
			// The string constructor turns null into an empty identifier, but this conversion
			// rejects null.
			if (oid == null)
				throw new ArgumentNullException("oid");
			return new ObjectIdentifier(oid);
		}

		/// <summary>
		/// Decodes the specified DER-encoded object identifier.
		/// </summary>
		/// <param name="buffer">DER-encoded object identifier.</param>
		/// <returns>
		/// The ObjectIdentifier instance that corresponds to the specified DER-encoded value.
		/// </returns>
		/// <remarks>This method expects an ASN.1 DER-encoded OID. The ASN.1 tag (6) and length of content bytes have to be included.
		/// See <see href="../Overview/Coding/IndexDer.htm">DER Decoder Diagnostics</see>
		/// for more information on how collect and analyse the diagnostics.
		/// </remarks>
		public static ObjectIdentifier Parse(byte[] buffer) {
			return ContentTypeNode.tjzc(buffer).wqrt;
		}

		internal ObjectIdentifier(string oid, string friendlyName) {
			// Null and empty input both produce an empty identifier and skip validation entirely.
			if (oid == null || oid.Length == 0) {
				_oid = "";
				_friendlyName = "";
				return;
			}
			ValidateOid(oid);
			InitializeNames(oid, friendlyName);
		}

		internal void InitializeNames(string oid, string friendlyName) {
			_oid = oid;
			// A non-empty friendly name given by the caller wins; otherwise the lookup result is
			// used, or the OID itself if that is null, so "1.2.3" with no name gets the friendly
			// name "1.2.3".
			if (friendlyName != null && friendlyName.Length != 0) {
				_friendlyName = friendlyName;
				return;
			}
			_friendlyName = LookupFriendlyName(oid);
			if (_friendlyName == null)
				_friendlyName = oid;
		}

		/// <summary>
		/// Returns the content bytes (without tag and length) for the current <see cref="ObjectIdentifier" /> value.
		/// </summary>
		/// <returns>An array containing the content bytes for the current <see cref="ObjectIdentifier" /> value.</returns>
		public byte[] ToArray() {
			// Delegates with useDer false, so it returns exactly what ContentTypeNode.tjza
			// produces for the stored string.
			return ToArray(useDer: false);
		}

		/// <summary>
		/// Returns bytes for the current <see cref="ObjectIdentifier" /> value, optionally encoded
		/// using DER rules.
		/// </summary>
		/// <param name="useDer">
		/// <see langword="true" /> to DER encode the resulting bytes;
		/// otherwise, <see langword="false" />.</param>
		/// <returns>
		/// An array containing the bytes for the current <see cref="ObjectIdentifier" />
		/// value.
		/// </returns>
		public byte[] ToArray(bool useDer) {
			if (!useDer)
				return ContentTypeNode.tjza(_oid);
			// The true branch wraps the string in a ContentTypeNode and serializes it with
			// Asn1Writer.nqxa.
			return Asn1Writer.nqxa(new ContentTypeNode(_oid));
		}

		private static void ValidateOid(string oid) {
			// The bytes are discarded; only an exception from the conversion matters, and it is
			// raised before any field is assigned.
			ContentTypeNode.tjza(oid);
		}

		/// <summary>
		/// Converts the current <see cref="ObjectIdentifier" /> value to a string.
		/// </summary>
		/// <returns>A <see cref="System.String" /> containing the <see cref="ObjectIdentifier.Value">Object identifier (OID)</see> value.</returns>
		public override string ToString() {
			return _oid;
		}

		private static string LookupFriendlyName(string oid) {
			// Returns its input unchanged, so the friendly name always equals the OID when none is
			// given.
			return oid;
		}
	}
}

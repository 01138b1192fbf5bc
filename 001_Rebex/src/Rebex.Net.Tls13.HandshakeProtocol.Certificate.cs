using System;
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

/// <summary>
/// Data structure used to describe one certificate entry of the certificate handshake message.
/// </summary>
internal struct CertificateEntry : IEquatable<CertificateEntry>, IExtensionCollection
{
	/// <summary>
	/// <c>nameof(<see cref="CertificateEntry"/>)</c>.
	/// </summary>
	public const string EntryTypeName = nameof(CertificateEntry);

	/// <summary>
	/// Type of the certificate entry.
	/// </summary>
	[ReadOnlyField]
	private readonly CertificateEntryType certificateType;

	/// <summary>
	/// Data for <c>X.509_SUBJECT_PUBLIC_KEY_INFO</c>.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<byte> subjectPublicKeyInfo;

	/// <summary>
	/// The ASN.1 DER encoded X.509 certificate data.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<byte> certificateData;

	/// <summary>
	/// List of <see cref="Extension"/>'s (extensions) that are connected to the <see cref="certificateData"/> or <see cref="subjectPublicKeyInfo"/>.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<Extension> certExtensions;

	/// <summary>
	/// Collection view of <see cref="certExtensions"/>.
	/// </summary>
	[ReadOnlyField]
	private readonly IExtensionCollection iCertExtensions;

	/// <summary>
	/// Constructs the instance of <see cref="CertificateEntry"/> using the provided arguments.
	/// </summary>
	/// <param name="type">Certificate entry type.</param>
	/// <param name="asn1SubjectPublicKeyInfo">The ASN.1 subjectPublicKeyInfo value (X.509_SUBJECT_PUBLIC_KEY_INFO) associated for the respective endpoint
	/// (as specified in RFC 7250).</param>
	/// <param name="certData">ASN.1 DER Encoded X.509 certificate.</param>
	/// <param name="extensions">List of <see cref="Extension"/> connected to the data.</param>
	/// <exception cref="ArgumentNullException"><paramref name="asn1SubjectPublicKeyInfo"/> or <paramref name="certData"/> is <c>null</c>.</exception>
	/// <exception cref="ArgumentException"><paramref name="type"/> is not valid value.</exception>
	public CertificateEntry(CertificateEntryType type, ByteSegment<byte> asn1SubjectPublicKeyInfo, ByteSegment<byte> certData, ByteSegment<Extension> extensions)
	{
		switch (type)
		{
			case CertificateEntryType.X509:
				if (certData.IsNull)
					throw new ArgumentNullException(nameof(certData));
				break;
			case CertificateEntryType.RawPublicKey:
				if (asn1SubjectPublicKeyInfo.IsNull)
					throw new ArgumentNullException(nameof(asn1SubjectPublicKeyInfo));
				break;
			default:
				throw new ArgumentException(nameof(type));
		}

		certificateType = type;
		subjectPublicKeyInfo = asn1SubjectPublicKeyInfo;
		certificateData = certData;
		certExtensions = extensions;
		iCertExtensions = ExtensionCollection.Create(certExtensions);
	}

	/// <summary>
	/// Type of the certificate entry.
	/// </summary>
	public CertificateEntryType EntryType => certificateType;

	/// <summary>
	/// The ASN.1 subjectPublicKeyInfo value (X.509_SUBJECT_PUBLIC_KEY_INFO) associated for the respective endpoint
	/// (as specified in RFC 7250).
	/// </summary>
	public ByteSegment<byte> PublicKeyInfo => subjectPublicKeyInfo;

	/// <summary>
	/// The ASN.1 DER encoded X.509 certificate data.
	/// </summary>
	public ByteSegment<byte> CertificateData => certificateData;

	/// <summary>
	/// Gets the data of the entry according to its type.
	/// </summary>
	/// <returns>Certificate data for X.509 entries, otherwise the public key info.</returns>
	public ByteSegment<byte> GetEntryData()
	{
		if (EntryType != CertificateEntryType.X509)
			return PublicKeyInfo;

		return CertificateData;
	}

	/// <summary>
	/// List of <see cref="Extension"/>'s (extensions) that are connected to the <see cref="certificateData"/> or <see cref="subjectPublicKeyInfo"/>.
	/// </summary>
	public ByteSegment<Extension> Extensions => certExtensions;

	/// <summary>
	/// Collection view of the extensions.
	/// </summary>
	public IExtensionCollection ExtensionList => iCertExtensions;

	/// <summary>
	/// Get <see cref="Extension"/>s from the list of extensions using the <paramref name="extensionType"/>.
	/// </summary>
	/// <param name="extensionType">Used to find the required extension.</param>
	/// <returns>Enumeration of extensions by the <paramref name="extensionType"/> (or empty).</returns>
	public IEnumerable<Extension> GetExtensions(ExtensionType extensionType) => ExtensionList.GetExtensions(extensionType);

	/// <summary>
	/// Count of <see cref="Extension"/>'s (extensions) that are connected to the entry.
	/// </summary>
	public int GetExtensionsLength() => ExtensionList.GetExtensionsLength();

	/// <summary>
	/// Check whether an <see cref="Extension"/> of the <paramref name="extensionType"/> is present.
	/// </summary>
	/// <param name="extensionType">Specification of the <see cref="Extension"/> type.</param>
	/// <returns><c>true</c> when an <see cref="Extension"/> of the <paramref name="extensionType"/> is present.</returns>
	public bool HasExtension(ExtensionType extensionType) => ExtensionList.HasExtension(extensionType);

	/// <summary>
	/// Equality.
	/// </summary>
	public bool Equals(CertificateEntry other)
	{
		if (EntryType != other.EntryType
		    || !PublicKeyInfo.Equals(other.PublicKeyInfo)
		    || !CertificateData.Equals(other.CertificateData))
			return false;

		return Extensions.Equals(other.Extensions);
	}

	/// <summary>
	/// Equality.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is CertificateEntry && Equals((CertificateEntry)obj);
	}

	/// <summary>
	/// Hash code of object.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = (int)EntryType;
			hashCode = (hashCode * 397) ^ PublicKeyInfo.GetHashCode();
			hashCode = (hashCode * 397) ^ CertificateData.GetHashCode();
			hashCode = (hashCode * 397) ^ Extensions.GetHashCode();

			return hashCode;
		}
	}

	/// <summary>
	/// Convenience ToString.
	/// </summary>
	public override string ToString()
		=> TlsMessageWriter.WriteCertificateEntry(this, new DumpWriter()).ToString();
}

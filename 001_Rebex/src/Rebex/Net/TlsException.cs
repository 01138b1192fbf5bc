/*
 * Defines the exception raised for TLS connection errors. It keeps the TLS alert, its fatal flag
 * and whether the error came from the remote end in the base exception's Data dictionary, so these
 * values survive serialization. The alert-based constructors all chain to the four-argument one,
 * which stores an Alert and marks the error local. Setting the alert fills ProtocolCode and
 * ProtocolMessage, and setting IsRemote picks the Status.
 */
namespace Rebex.Net
{
	using System;
	using System.Runtime.Serialization;
	using System.Security;
    using System.Globalization;

	/// <summary>
	/// The exception that is thrown when Transport Layer Security connection error occurs.
	/// </summary>
	[Serializable]
	public partial class TlsException : NetworkSessionException
	{
		#region Private Members

		// store data in base exception which allows serialization
		const string TlsAlert = "TlsAlert";
		const string TlsIsRemote = "TlsIsRemote";
		const string TlsIsFatal = "TlsIsFatal";
		const string TlsData = "TlsData";

		/// <summary>
		/// Reads the stored Alert back from Data, or null if none is stored. Setting a non-null
		/// alert also records its fatal flag and derives the protocol code and message from its
		/// description byte.
		/// </summary>
		internal Alert AlertDetails
		{
			get { return Data[TlsAlert] as Alert; }
			set
			{
				// A null value clears ProtocolCode and ProtocolMessage but leaves the existing
				// Data entries in place.
				if (value != null)
				{
					Data[TlsAlert] = value;
					Data[TlsIsFatal] = value.IsFatal;
					// The invariant culture keeps the code as plain digits whatever the current
					// thread culture is.
					this.ProtocolCode = value.Description.ToString(CultureInfo.InvariantCulture);
					ProtocolMessage = GetDescription((AlertDescription)value.Description);
				}
				else
				{
					ProtocolCode = null;
					ProtocolMessage = null;
				}
			}
		}

		internal bool IsRemote
		{
			get
			{
				// The Data entry may be missing or of another type, for example after
				// deserialization, so anything that is not a bool reads as false.
				object value = Data[TlsIsRemote];
				return (value is bool) ? (bool)value : false;
			}
			set
			{
				Data[TlsIsRemote] = value;
				// A remote error is reported as a protocol error; a local one is reported as an
				// operation failure.
				if (value)
					Status = NetworkSessionExceptionStatus.ProtocolError;
				else
					Status = NetworkSessionExceptionStatus.OperationFailure;
			}
		}

		#endregion

		/// <summary>
		/// Constructor used by deserializer.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
        public TlsException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Returns the enum member's name as text, and "UnknownError" for any value not listed.
		/// </summary>
		private static string GetDescription(AlertDescription description)
		{
			switch (description)
			{
				case AlertDescription.CloseNotify: return "CloseNotify";
				case AlertDescription.UnexpectedMessage: return "UnexpectedMessage";
				case AlertDescription.BadRecordMac: return "BadRecordMac";
				case AlertDescription.DecryptionFailed: return "DecryptionFailed";
				case AlertDescription.RecordOverflow: return "RecordOverflow";
				case AlertDescription.DecompressionFailure: return "DecompressionFailure";
				case AlertDescription.HandshakeFailure: return "HandshakeFailure";
				case AlertDescription.NoCertificate: return "NoCertificate";
				case AlertDescription.BadCertificate: return "BadCertificate";
				case AlertDescription.UnsupportedCertificate: return "UnsupportedCertificate";
				case AlertDescription.CertificateRevoked: return "CertificateRevoked";
				case AlertDescription.CertificateExpired: return "CertificateExpired";
				case AlertDescription.CertificateUnknown: return "CertificateUnknown";
				case AlertDescription.IllegalParameter: return "IllegalParameter";
				case AlertDescription.UnknownCa: return "UnknownCa";
				case AlertDescription.AccessDenied: return "AccessDenied";
				case AlertDescription.DecodeError: return "DecodeError";
				case AlertDescription.DecryptError: return "DecryptError";
				case AlertDescription.ExportRestriction: return "ExportRestriction";
				case AlertDescription.ProtocolVersion: return "ProtocolVersion";
				case AlertDescription.InsufficientSecurity: return "InsufficientSecurity";
				case AlertDescription.InternalError: return "InternalError";
				case AlertDescription.UserCanceled: return "UserCanceled";
				case AlertDescription.NoRenegotiation: return "NoRenegotiation";
				default:
					return "UnknownError";
			}
		}

		/// <summary>
		/// For example, HandshakeFailure with isRemote false gives "Fatal error 'HandshakeFailure'
		/// has been encountered on the local connection end."
		/// </summary>
		internal static string FormatFatalMessage(AlertDescription description, bool isRemote)
		{
			if (isRemote)
				return String.Format("Fatal error '{0}' has been reported by the remote connection end.", GetDescription(description));
			else
				return String.Format("Fatal error '{0}' has been encountered on the local connection end.", GetDescription(description));
		}

		/// <summary>
		/// Default messages always use the local-end wording.
		/// </summary>
		private static string GetMessage(AlertDescription description)
		{
			return FormatFatalMessage(description, false);
		}

		internal TlsException(SignatureKind level, AlertDescription description)
			: this(level, description, GetMessage(description), null)
		{ }

		/// <summary>
		/// Passes SignatureKind.Dsa as the alert level.
		/// </summary>
		internal TlsException(AlertDescription description, Exception innerException)
			: this(SignatureKind.Dsa, description, GetMessage(description), innerException)
		{ }

		internal TlsException(AlertDescription description)
			: this(description, GetMessage(description))
		{ }

		internal TlsException(AlertDescription description, string message)
			: this(SignatureKind.Dsa, description, message, null)
		{ }

		public TlsException(string message) : this(message, null) { }

		/// <summary>
		/// Stores no alert, so ProtocolCode and ProtocolMessage are not set here. IsRemote is true
		/// unless forceLocal is set.
		/// </summary>
		internal TlsException(bool forceLocal, string message)
			: this(message, null)
		{
			IsRemote = !forceLocal;
		}

        /// <summary>
        /// Common target of the alert-based constructors. The level and description are narrowed to
        /// bytes for the Alert, and the error is always marked local.
        /// </summary>
        internal TlsException(SignatureKind level, AlertDescription description, string message, Exception innerException)
            : base(message, innerException)
        {
            AlertDetails = new Alert((byte)level, (byte)description);
            IsRemote = false;
        }

		/// <summary>
		/// Lets internal code override the Status chosen by IsRemote. Setting IsRemote afterwards
		/// replaces it again.
		/// </summary>
		internal void SetStatus(NetworkSessionExceptionStatus status)
        {
            this.Status = status;
        }
	}
}

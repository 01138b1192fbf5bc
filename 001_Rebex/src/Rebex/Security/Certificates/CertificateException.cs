using System;

namespace Rebex.Security.Certificates
{
	/// <include file='CertificateErrors.doc.xml' path='/doc/class[@name="CertificateException"]/*'/>
	/// <seealso cref="System.Security.Cryptography.CryptographicException"/>
	/// <threadsafety static="true" instance="false"/>
	/// <conditional value="!target_monodroid" />
	[Serializable]
	public class CertificateException : System.Security.Cryptography.CryptographicException
	{
		/// <include file='CertificateErrors.doc.xml' path='/doc/certificateexception/ctor/*'/>
		public CertificateException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		/// <include file='CertificateErrors.doc.xml' path='/doc/certificateexception/ctor[@name="String"]/*'/>
		public CertificateException(string message)
			: base(message)
		{
		}

		/// <include file='CertificateErrors.doc.xml' path='/doc/certificateexception/ctor[@name="String Exception"]/*'/>
		public CertificateException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

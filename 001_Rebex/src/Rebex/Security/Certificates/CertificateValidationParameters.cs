/*
 * Holds the options for chain validation together with an internal PadMode policy. Both values can
 * be changed at any time and are stored without checks. The public constructor chains to the
 * internal one with ValidationOptions.None and PadMode.pneg.
 */
using Rebex.Security.Cryptography.Pkcs;

namespace Rebex.Security.Certificates
{
	/// <include file='CertificateValidationParameters.doc.xml' path='/doc/class[@name="CertificateValidationParameters"]/*'/>
	/// <threadsafety static="false" instance="false"/>
	/// <conditional value="!target_monodroid" />
	public class CertificateValidationParameters
	{
		private ValidationOptions options;
		private PadMode policy;

		/// <include file='CertificateValidationParameters.doc.xml' path='/doc/certificatevalidationparameters/options/*'/>
		/// <seealso cref="CertificateValidationParameters"/>
		/// <seealso cref="ValidationOptions"/>
		public ValidationOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// BindingCertificateEngine.Validate reads only Options, so this value has no effect on
		/// that path.
		/// </summary>
		internal PadMode Policy
		{
			get { return policy; }
			set { policy = value; }
		}

        internal CertificateValidationParameters(ValidationOptions options, PadMode keyUsageItem)
		{
			// Values are stored through the property setters, which store them as given.
			Options = options;
			Policy = keyUsageItem;
		}

		/// <include file='CertificateValidationParameters.doc.xml' path='/doc/certificatevalidationparameters/ctor/*'/>
		public CertificateValidationParameters()
			: this(ValidationOptions.None, PadMode.pneg)
		{ }
	}
}

/*
 * Provides two shared engines, one transient and one permanent, that differ only in the flag they
 * pass to key binding. Bind uses the first binder its platform checks allow and throws when
 * neither is allowed. Chain building wraps an optional extra certificate list in a temporary
 * store, which is disposed once the chain is built. Both chain building and validation call a hook
 * before and after the CertificateChain work.
 */
using System;
using System.Collections.Generic;

using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Pkcs;

internal sealed class BindingCertificateEngine : CertificateEngine
{
	// For Binding.
	private static readonly CertificateEngine transientEngine = new BindingCertificateEngine(false);
	private static readonly CertificateEngine permanentEngine = new BindingCertificateEngine(true);

	public static CertificateEngine GetTransient()
	{
		return transientEngine;
	}

	public static CertificateEngine GetPermanent()
	{
		return permanentEngine;
	}

	private readonly bool permanent;
	private BindingCertificateEngine(bool permanent)
	{
		this.permanent = permanent;
	}

	// Binding.
	/// <summary>Binds private key to a certificate.</summary>
	public override void Bind(Certificate certificate, PrivateKeyInfo privateKey, CertificateKeyParameters parameters)
	{
		// The branches are checked in order. When neither flag is set, both the transient and the
		// permanent engine throw.
		if (RsaBlobHeader.npiy)
		{
			CertificateBinder.mjpg(certificate, privateKey, permanent);
		}
#pragma warning disable 0162
		else if (ArgumentValidation.UseSystemDefaults)
		{
			PermanentBinder.ugel(privateKey, certificate.qelv(), permanent);
		}
#pragma warning restore 0162
		else
		{
			throw new System.Security.Cryptography.CryptographicException("Permanent bind is not supported on this platform.");
		}
	}

	// Chain building.
	public override CertificateChain BuildChain(Certificate certificate, IEnumerable<Certificate> extraStore)
	{
		if (certificate == null)
		{
			throw new ArgumentNullException(nameof(certificate));
		}
		// When extraStore is null the store is null, and the using statement disposes nothing.
		using (CertificateStore clzy = extraStore != null ? new CertificateStore(extraStore) : null)
		{
			// The internal overload is called with the store while it is still open, and the store
			// is disposed after the chain is returned.
			return BuildChain(certificate, clzy);
		}
	}

	internal override CertificateChain BuildChain(Certificate certificate, CertificateStore store)
	{
		if (certificate == null)
		{
			throw new ArgumentNullException("certificate");
		}

		rqpk(certificate);

		var builtChain = CertificateChain.BuildFrom(certificate, store, CertificateChain.auwo());

		rqpl(certificate, builtChain);

		return builtChain;
	}

	// Validation.
	public override ValidationResult Validate(CertificateChain chain, CertificateValidationParameters parameters)
	{
		if (chain == null)
		{
			throw new ArgumentNullException("chain");
		}

		rqpm(chain);

		// When parameters is null, validation runs with default options, and only Options is read
		// from parameters.
		var options = parameters != null ? parameters.Options : default(ValidationOptions);
		var result = chain.Validate(null, options, CertificateChain.auwo());

		rqpn(chain, result);

		return result;
	}
}

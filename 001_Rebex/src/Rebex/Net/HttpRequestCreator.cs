using System;
using System.Net;

namespace Rebex.Net
{
	/// <summary>
	/// Creates the library's HTTP requests, and serves them to System.Net.WebRequest once registered.
	/// </summary>
	public class HttpRequestCreator : IValidatingCertificateEvent
	{
		public HttpRequestCreator()
		{
			Settings = new SslSettings();
			Proxy = new Proxy();
			CertificateVerifier = new ValidatingCertificateVerifier(this, null);
		}

		public SslSettings Settings { get; }

		/// <summary>
		/// Raised to let the caller decide on a server's certificate; left undecided, the settings' verifier decides.
		/// </summary>
		public event EventHandler<SslCertificateValidationEventArgs> ValidatingCertificate;

		/// <summary>
		/// Checks the servers' certificates of this creator's connections.
		/// </summary>
		internal ICertificateVerifier CertificateVerifier { get; }

		bool IValidatingCertificateEvent.HasValidatingCertificate => ValidatingCertificate != null;

		void IValidatingCertificateEvent.CallValidatingCertificateEvent(SslCertificateValidationEventArgs e)
		{
			ValidatingCertificate?.Invoke(this, e);
		}

		public Proxy Proxy { get; }

		public ILogWriter LogWriter { get; set; }

		/// <summary>
		/// Makes WebRequest.Create use this creator for http:// and https:// addresses.
		/// </summary>
		public void Register()
		{
			// The framework keeps the first creator registered for a prefix, so the shared instance is
			// registered and this creator is handed to it.
			WebRequest.RegisterPrefix("http://", HttpWebRequestCreator.Instance);
			WebRequest.RegisterPrefix("https://", HttpWebRequestCreator.Instance);
			HttpWebRequestCreator.Instance.Register(this);
			Log(LogLevel.Debug, "HTTP", "Registered for http:// and https://.");
		}

		public WebRequest Create(Uri uri)
		{
			if (uri == null)
				throw new ArgumentNullException("uri");
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				throw new NotSupportedException("Unsupported URI scheme: " + uri.Scheme + ".");
			return new HttpRequest(this, uri);
		}

		internal void Log(LogLevel level, string area, string format, params object[] args)
		{
			ILogWriter writer = LogWriter;
			if (writer == null || level < writer.Level)
				return;
			writer.Write(level, typeof(HttpRequestCreator), 0, area, args.Length == 0 ? format : string.Format(format, args));
		}
	}

	public enum ProxyType
	{
		None,
		HttpConnect,
	}

	public enum ProxyAuthentication
	{
		Basic,
		Ntlm,
	}

	/// <summary>
	/// The proxy that connections go through.
	/// </summary>
	public class Proxy
	{
		public Proxy()
		{
			Port = 8080;
		}

		public ProxyType ProxyType { get; set; }

		/// <summary>
		/// Proxy host name, optionally with ":port".
		/// </summary>
		public string Host { get; set; }

		public int Port { get; set; }

		public ProxyAuthentication AuthenticationMethod { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Asn1;

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Represents a PKCS #10 certification request.
	/// </summary>
	/// <remarks>
	/// <para>A certification request (often referred to as a PKCS #10 object) is a message containing public key
	/// and the <see cref="Subject"/> the certificate is requested for. The request can be
	/// sent to the certification authority to get the signed certificate.</para>
	/// <para>A certification request can be serialized to a sequence of bytes by the
	/// <see cref="Encode"/> method or saved to a <see cref="System.IO.Stream"/>.</para>
	/// </remarks>
	public class CertificationRequest : IAsn1Node
	{
		private PublicKeyNode encodedRequestInfo;
		private Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier signatureAlgorithm;
		private SignatureValue signatureValue;
		private RequestInfo requestInfo;
		private Rebex.Security.Certificates.DistinguishedName subject;
		private Rebex.Security.Certificates.CertificateExtensionCollection certificateExtensions;

		/// <summary>
		/// Initializes a new instance of the <b>CertificationRequest</b> class with the specified subject and public key.
		/// </summary>
		/// <param name="subject">A subject of the certification request.</param>
		/// <param name="publicKey">A public key to identify the request creator.</param>
		/// <exception cref="System.ArgumentNullException">Either <paramref name="subject"/> or
		/// <paramref name="publicKey"/> is null.</exception>
		public CertificationRequest(DistinguishedName subject, PublicKeyInfo publicKey)
		{
			if (subject == null)
				throw new ArgumentNullException("subject");
			if (publicKey == null)
				throw new ArgumentNullException("publicKey");

			this.requestInfo = new RequestInfo();
			this.requestInfo.twgn = subject;
			this.requestInfo.twgp = publicKey;
			this.subject = subject;
			this.certificateExtensions = new CertificateExtensionCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <b>CertificationRequest</b> class with the specified byte array
		/// containing certification request.
		/// </summary>
		/// <param name="request">A byte array containing the certification request.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="request" /> is null.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="request" /> is not properly formatted as specified by PKCS#10 or the byte array is empty.</exception>
		public CertificationRequest(byte[] request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			if (request.Length == 0)
				throw new ArgumentException("No data.", "request");

			// convert PEM
			if (request[0] != 0x30)
				request = ConvertPem(request);

			// parse request
			Asn1Codec.bhhd(this, request);
		}

		static byte[] ConvertPem(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] >= 0x7F)
					throw new CryptographicException("Invalid certification request format.");
			}

			string text = EncodingTools.ASCII.GetString(data, 0, data.Length).TrimEnd('\0').Trim();

			// replace obsoleted header name
			text = text.Replace("NEW CERTIFICATE REQUEST", "CERTIFICATE REQUEST");

			// check markers
			const string head = "-----BEGIN CERTIFICATE REQUEST-----";
			const string tail = "-----END CERTIFICATE REQUEST-----";
			if (!text.StartsWith(head, StringComparison.Ordinal))
				throw new CryptographicException("Invalid certification request format.");
			if (!text.EndsWith(tail, StringComparison.Ordinal))
				throw new CryptographicException("Invalid certification request format.");

			// cut out the markers
			text = text.Substring(head.Length, text.Length - head.Length - tail.Length);

			// decode the body
			try
			{
				return Convert.FromBase64String(text);
			}
			catch (FormatException e)
			{
				throw new CryptographicException("Invalid Base-64 encoding of a certification request.", e);
			}
		}

		void EnsureSigned()
		{
			if (((this.signatureValue != null) == false))
				throw new System.InvalidOperationException("The request has not been signed yet.");
		}

		/// <summary>
		/// Serializes a certification request to the file as base-64 encoded stream enclosed between
		/// -----BEGIN CERTIFICATE REQUEST----- and -----END CERTIFICATE REQUEST----- markers.
		/// </summary>
		/// <param name="filePath">A path to the file to save request to.</param>
		public void Save(string filePath)
		{
			// check parameters
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			// check state
			this.EnsureSigned();

			// open file
			using (Stream stream = ewiq.mprs(filePath))
			{
				// save to stream
				this.Save(stream);
			}
		}

		/// <summary>
		/// Serializes a certification request to the generic stream enclosed between -----BEGIN CERTIFICATE REQUEST-----
		/// and -----END CERTIFICATE REQUEST----- markers.
		/// </summary>
		/// <param name="stream">A stream to save certification request to.</param>
		public void Save(Stream stream)
		{
			// check parameters
			if (stream == null)
				throw new ArgumentNullException("stream");

			// pull cert request
			byte[] certReq = this.Encode();

			// write data enclosed between markers to the stream
			StreamWriter sw = new StreamWriter(new NonClosingStream(stream, true));
			using (sw)
			{
				sw.WriteLine("-----BEGIN CERTIFICATE REQUEST-----");
				Base64Writer.trla(sw, certReq);
				sw.WriteLine("-----END CERTIFICATE REQUEST-----");
			}
		}

		/// <summary>
		/// Verifies the signature of the certification request.
		/// </summary>
		/// <returns>True if signature is valid, false otherwise.</returns>
		/// <exception cref="System.InvalidOperationException">The certification request has not been already signed.</exception>
		public bool Validate()
		{
			return this.Validate(null);
		}

		/// <summary>
		/// Verifies the signature of the certification request and checks whether it corresponds to the specified
		/// subject (Subject node of the certification request).
		/// </summary>
		/// <param name="subject">Subject to compare.</param>
		/// <returns>True if signature is valid, false otherwise.</returns>
		/// <exception cref="System.InvalidOperationException">The certification request has not been already signed.</exception>
		public bool Validate(DistinguishedName subject)
		{
			// check if the request has been already signed
			if (((this.signatureValue != null) == false))
				throw new System.InvalidOperationException("The request has not been signed yet.");

			using (var key = new Rebex.Security.Cryptography.AsymmetricKeyAlgorithm())
			{
				// import a key
				key.ImportKey(this.requestInfo.twgp);

				// sign and compare
				byte[] originalNodes = this.encodedRequestInfo.dbnz;
				Rebex.Security.Cryptography.SignatureParameters parameters = new Rebex.Security.Cryptography.SignatureParameters();
				parameters.HashAlgorithm = this.signatureAlgorithm.vcpu(true);
				// we need to verify against the original bytes, since handling of particular
				// object identifiers  may wary
				if ((key.VerifyMessage(originalNodes, this.signatureValue.eryj, parameters) == false))
					return false;
			}

			// validate subject
			if ((subject != null))
			{
				if ((this.requestInfo.twgn.ToString() != subject.ToString()))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Signs the certification request with the specified private key.
		/// </summary>
		/// <param name="privateKey">Private key of the certificate creator (requester).</param>
		/// <param name="signatureHashAlgorithm">A signature hash algorithm. <b>Unknown</b> means auto-detection by the public key type.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="privateKey"/> is null.</exception>
		/// <exception cref="System.InvalidOperationException">The certification request has been already signed.</exception>
		public void Sign(PrivateKeyInfo privateKey, Rebex.Security.Certificates.SignatureHashAlgorithm signatureHashAlgorithm)
		{
			// check argument
			if (privateKey == null)
				throw new System.ArgumentNullException("privateKey");

			// check if the request has been already signed
			if ((this.signatureValue == null) == false)
				throw new System.InvalidOperationException("The request has already been signed.");

			using (var key = new Rebex.Security.Cryptography.AsymmetricKeyAlgorithm())
			{
				// import a key
				key.ImportKey(privateKey);

				// set signature algorithm
				this.signatureAlgorithm = key.bmhh(signatureHashAlgorithm);

				// sign
				this.Sign(key);
			}
		}

		/// <summary>
		/// Signs the certification request with the specified private key.
		/// </summary>
		/// <param name="algorithm">A private key of the certification request creator.</param>
		/// <param name="signatureHashAlgorithm">A signature hash algorithm. <b>Unknown</b> means auto-detection by the public key type.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="algorithm"/> is null.</exception>
		/// <exception cref="System.InvalidOperationException">The certification request has been already signed.</exception>
		public void Sign(AsymmetricKeyAlgorithm algorithm, Rebex.Security.Certificates.SignatureHashAlgorithm signatureHashAlgorithm)
		{
			// check argument
			if (algorithm == null)
				throw new System.ArgumentNullException("algorithm");

			// check if the request has been already signed
			if ((this.signatureValue == null) == false)
				throw new System.InvalidOperationException("The request has already been signed.");

			// set signature algorithm
			this.signatureAlgorithm = algorithm.bmhh(signatureHashAlgorithm);

			// sign
			this.Sign(algorithm);
		}

		/// <summary>
		/// Signs the certification request with the specified private key.
		/// </summary>
		/// <param name="algorithm">A private key of the certification request creator.</param>
		/// <param name="signatureHashAlgorithm">A signature hash algorithm. <b>Unknown</b> means auto-detection by the public key type.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="algorithm"/> is null.</exception>
		/// <exception cref="System.InvalidOperationException">The certification request has been already signed.</exception>
		public void Sign(AsymmetricAlgorithm algorithm, Rebex.Security.Certificates.SignatureHashAlgorithm signatureHashAlgorithm)
		{
			// check argument
			if (algorithm == null)
				throw new System.ArgumentNullException("algorithm");

			// check if the request has been already signed
			if ((this.signatureValue == null) == false)
				throw new System.InvalidOperationException("The request has already been signed.");

			// create a container for the private key
			using (AsymmetricKeyAlgorithm privateKey = AsymmetricKeyAlgorithm.CreateFrom(algorithm, false))
			{
				// set signature algorithm
				this.signatureAlgorithm = privateKey.bmhh(signatureHashAlgorithm);

				// sign
				this.Sign(privateKey);
			}
		}

		void Sign(AsymmetricKeyAlgorithm privateKey)
		{
			// add a certiticate extension
			int count = this.certificateExtensions.Count;
			if (count > 0)
			{
				// serialize extensions
				byte[] extensions = Asn1Writer.nqxa(this.certificateExtensions);

				// create an attribute
				CryptographicAttributeNode attr = new CryptographicAttributeNode("1.2.840.113549.1.9.14",
					new byte[][] { extensions });
				this.requestInfo.twgo.Add(attr);
			}
			this.certificateExtensions.rfls();
			this.requestInfo.twgo.rfls();

			// serialize the request
			byte[] rawCert = Asn1Writer.nqxa(this.requestInfo);

			// set decoded data
			this.encodedRequestInfo = new PublicKeyNode(rawCert);

			// sign request
			Rebex.Security.Cryptography.SignatureParameters parameters = new Rebex.Security.Cryptography.SignatureParameters();
			parameters.HashAlgorithm = this.signatureAlgorithm.vcpu(true);
			byte[] signature = privateKey.SignMessage(rawCert, parameters);

			// set decoded data
			this.signatureValue = new SignatureValue(signature, 0);
		}

		/// <summary>
		/// Gets the public key of the requesting client.
		/// </summary>
		/// <value>The public key of the requesting client.</value>
		public PublicKeyInfo PublicKey
		{
			get { return this.requestInfo.twgp; }
		}

		/// <summary>
		/// Gets the public key of the requesting client.
		/// </summary>
		/// <value>The public key of the requesting client.</value>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		[Obsolete("This property has been deprecated and will be removed. Use PublicKey property instead.", true)]
		public SubjectPublicKeyInfo PublicKeyInfo
		{
			get { throw new NotSupportedException("This property is no longer supported. Use PublicKey property instead."); }
		}

		/// <summary>
		/// Gets the subject of the certification request.
		/// </summary>
		/// <value>A subject of the certification request.</value>
		public DistinguishedName Subject
		{
			get { return this.subject; }
		}

		/// <summary>
		/// Gets list of hostnames in subject alternative name certificate extension.
		/// </summary>
		public string[] GetAlternativeHostnames()
		{
			CertificateExtension extension = null;
			for (int i = 0; i < this.certificateExtensions.Count; i++)
			{
				if (this.certificateExtensions[i].Oid == "2.5.29.17") // OID for: subject alternative name
				{
					extension = this.certificateExtensions[i];
					break;
				}
			}
			if (extension == null)
				return null;

			SubjectAltNameParser name = new SubjectAltNameParser();
			Asn1Codec.bhhd(name, extension.Value);

			ArrayList results = new ArrayList();
			string[] dnsNames = name.fwwb(MessageType.Control);
			for (int i = 0; i < dnsNames.Length; i++)
			{
				string name2 = dnsNames[i];
				results.Add(name2);
			}
			IPAddress[] addresses = name.fwwd();
			for (int i = 0; i < addresses.Length; i++)
			{
				IPAddress address = addresses[i];
				results.Add(address.ToString());
			}

			if (results.Count == 0)
				return null;
			return (string[])results.ToArray(typeof(string));
		}

		/// <summary>
		/// Gets list of cryptographic attributes.
		/// </summary>
		public CryptographicAttributeCollection Attributes
		{
			get { return this.requestInfo.twgo; }
		}

		/// <summary>
		/// Gets list of certificate extensions.
		/// </summary>
		public Rebex.Security.Certificates.CertificateExtensionCollection CertificateExtensions
		{
			get { return this.certificateExtensions; }
		}

		/// <summary>
		/// Encodes value of this object.
		/// </summary>
		public byte[] Encode()
		{
			// check state
			this.EnsureSigned();

			return Asn1Writer.nqxa(this);
		}

		void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuer(Rebex.Security.Cryptography.Asn1.Asn1Type type, bool tagged, int tagNumber)
		{
			Asn1Codec.bhhg(Rebex.Security.Cryptography.Asn1.Asn1Type.Sequence, type, tagged);
		}

		Rebex.Security.Cryptography.Asn1.IAsn1Node Rebex.Security.Cryptography.Asn1.IAsn1Node.yues(Rebex.Security.Cryptography.Asn1.Asn1Type type, bool tagged,
int tagNumber)
		{
			switch (tagNumber)
			{
				case (0):
					this.encodedRequestInfo = new PublicKeyNode();
					return this.encodedRequestInfo;

				case (1):
					this.signatureAlgorithm = new Rebex.Security.Cryptography.Pkcs.AlgorithmIdentifier();
					return this.signatureAlgorithm;

				case (2):
					this.signatureValue = new SignatureValue();
					return this.signatureValue;

				default:
					return null;
			}
		}

		void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuet(byte[] buffer, int offset, int length)
		{
		}

		void Rebex.Security.Cryptography.Asn1.IAsn1Node.yueu()
		{
			if ((this.encodedRequestInfo == null))
				throw new System.Security.Cryptography.CryptographicException("Certificate request info not found in certification request.");
			if ((this.signatureAlgorithm == null))
				throw new System.Security.Cryptography.CryptographicException("Signature algorithm not found in certification request.");
			if ((this.signatureValue == null))
				throw new System.Security.Cryptography.CryptographicException("Signature not found in certification request.");

			// decode request
			this.requestInfo = new RequestInfo();
			Asn1Codec.bhhd(this.requestInfo, this.encodedRequestInfo.dbnz);

			// request subject
			this.subject = this.requestInfo.twgn.tbqd();

			// request certificate extensions
			foreach (var attr in this.requestInfo.twgo)
			{
				if (attr.Oid.Value == "1.2.840.113549.1.9.14")
				{
					if (attr.Values.Count > 0)
					{
						byte[] extensions = (byte[])attr.Values[0];
						this.certificateExtensions = new CertificateExtensionCollection(extensions);
						this.certificateExtensions.rfls();
					}
				}
			}

			// load extensions for empty requests
			this.certificateExtensions = this.certificateExtensions ?? new CertificateExtensionCollection();
		}

		void Rebex.Security.Cryptography.Asn1.IAsn1Node.yuev(Asn1Writer writer)
		{
			writer.nqws(this.encodedRequestInfo, this.signatureAlgorithm, this.signatureValue);
		}
	}
}

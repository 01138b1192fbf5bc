/*
 * An X.500 distinguished name over the platform's X500DistinguishedName: DER encoding in and out,
 * text for display.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Certificates
{
	/// <summary>
	/// An X.500 distinguished name.
	/// </summary>
	public class DistinguishedName
	{
		private readonly X500DistinguishedName name;

		/// <summary>
		/// Initializes a new instance from its DER encoding.
		/// </summary>
		public DistinguishedName(byte[] encodedName)
		{
			if (encodedName == null)
				throw new ArgumentNullException("encodedName");
			name = new X500DistinguishedName(encodedName);
		}

		internal DistinguishedName(X500DistinguishedName name)
		{
			this.name = name;
		}

		/// <summary>
		/// Gets the DER encoding of the name.
		/// </summary>
		public byte[] ToArray()
		{
			return (byte[])name.RawData.Clone();
		}

		/// <summary>
		/// Returns the name as text.
		/// </summary>
		public override string ToString()
		{
			return name.Name;
		}
	}
}

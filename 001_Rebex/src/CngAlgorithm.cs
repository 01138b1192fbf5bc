/*
 * Describes an algorithm as a name and an optional curve, and works out the derived strings once
 * in the constructor. If no curve is given, the curve falls back to the name. The constructor
 * builds null-terminated copies of both strings and a full name that joins them. Equality, hashing
 * and the == and != operators all compare only that full name. A static constructor creates a
 * fixed set of shared instances, which are exposed through read-only static properties.
 */
using System;

internal class CngAlgorithm : IEquatable<CngAlgorithm>
{
	/// <summary>
	/// The constructor appends this character to the name and to the curve to form the
	/// NullTerminatedName and NullTerminatedCurve values.
	/// </summary>
	private const char NullTerminator = '\0';

	private readonly string name;

	private readonly string curve;

	/// <summary>
	/// Assigned once in the constructor by BuildFullName, and never changed afterwards. It is the
	/// only value that Equals and GetHashCode look at.
	/// </summary>
	private string fullName;

	private string nullTerminatedName;

	private string nullTerminatedCurve;

	/// <summary>
	/// The static constructor fills in each of these shared instances. Those built from a name
	/// alone have a curve equal to their name, so HasCurve is false for them.
	/// </summary>
	private static readonly CngAlgorithm ecdhP256;

	private static readonly CngAlgorithm ecdhP384;

	private static readonly CngAlgorithm ecdhP521;

	private static readonly CngAlgorithm ecdsaP256;

	private static readonly CngAlgorithm ecdsaP384;

	private static readonly CngAlgorithm ecdsaP521;

	private static readonly CngAlgorithm sha256;

	private static readonly CngAlgorithm sha384;

	private static readonly CngAlgorithm sha512;

	private static readonly CngAlgorithm ecdhBrainpoolP256r1;

	private static readonly CngAlgorithm ecdhBrainpoolP384r1;

	private static readonly CngAlgorithm ecdhBrainpoolP512r1;

	private static readonly CngAlgorithm ecdsaBrainpoolP256r1;

	private static readonly CngAlgorithm ecdsaBrainpoolP384r1;

	private static readonly CngAlgorithm ecdsaBrainpoolP512r1;

	private static readonly CngAlgorithm ecdsaSecP256k1;

	private static readonly CngAlgorithm ecdhSecP256k1;

	private static readonly CngAlgorithm ecdsaSecP256r1;

	private static readonly CngAlgorithm ecdhSecP256r1;

	private static readonly CngAlgorithm ecdsaSecP384r1;

	private static readonly CngAlgorithm ecdhSecP384r1;

	private static readonly CngAlgorithm ecdsaSecP521r1;

	private static readonly CngAlgorithm ecdhSecP521r1;

	private static readonly CngAlgorithm rsa;

	private static readonly CngAlgorithm dsa;

	private static readonly CngAlgorithm aes;

	public string FullName
	{
		get
		{
			return fullName;
		}
		private set
		{
			fullName = value;
		}
	}

	public string NullTerminatedName
	{
		get
		{
			return nullTerminatedName;
		}
		private set
		{
			nullTerminatedName = value;
		}
	}

	public string NullTerminatedCurve
	{
		get
		{
			return nullTerminatedCurve;
		}
		private set
		{
			nullTerminatedCurve = value;
		}
	}

	public string Name => name;

	public string Curve => curve;

	public static CngAlgorithm EcdhP256 => ecdhP256;

	public static CngAlgorithm EcdhP384 => ecdhP384;

	public static CngAlgorithm EcdhP521 => ecdhP521;

	public static CngAlgorithm EcdsaP256 => ecdsaP256;

	public static CngAlgorithm EcdsaP384 => ecdsaP384;

	public static CngAlgorithm EcdsaP521 => ecdsaP521;

	public static CngAlgorithm Sha256 => sha256;

	public static CngAlgorithm Sha384 => sha384;

	public static CngAlgorithm Sha512 => sha512;

	public static CngAlgorithm EcdhBrainpoolP256r1 => ecdhBrainpoolP256r1;

	public static CngAlgorithm EcdhBrainpoolP384r1 => ecdhBrainpoolP384r1;

	public static CngAlgorithm EcdhBrainpoolP512r1 => ecdhBrainpoolP512r1;

	public static CngAlgorithm EcdsaBrainpoolP256r1 => ecdsaBrainpoolP256r1;

	public static CngAlgorithm EcdsaBrainpoolP384r1 => ecdsaBrainpoolP384r1;

	public static CngAlgorithm EcdsaBrainpoolP512r1 => ecdsaBrainpoolP512r1;

	public static CngAlgorithm EcdsaSecP256k1 => ecdsaSecP256k1;

	public static CngAlgorithm EcdhSecP256k1 => ecdhSecP256k1;

	public static CngAlgorithm EcdsaSecP256r1 => ecdsaSecP256r1;

	public static CngAlgorithm EcdhSecP256r1 => ecdhSecP256r1;

	public static CngAlgorithm EcdsaSecP384r1 => ecdsaSecP384r1;

	public static CngAlgorithm EcdhSecP384r1 => ecdhSecP384r1;

	public static CngAlgorithm EcdsaSecP521r1 => ecdsaSecP521r1;

	public static CngAlgorithm EcdhSecP521r1 => ecdhSecP521r1;

	public static CngAlgorithm Rsa => rsa;

	public static CngAlgorithm Dsa => dsa;

	public static CngAlgorithm Aes => aes;

	/// <summary>
	/// The strings are compared ordinally and case-sensitively. So new CngAlgorithm("ECDH",
	/// "secP256r1") equals EcdhSecP256r1, because both full names are "ECDH-secP256r1". EcdhP256 is
	/// a different value, because its full name is "ECDH_P256".
	/// </summary>
	public bool Equals(CngAlgorithm other)
	{
		if ((object)other == null)
		{
			return false;
		}
		if ((object)this == other)
		{
			return true;
		}
		return string.Equals(FullName, other.FullName);
	}

	/// <summary>
	/// The curve defaults to the name, so this is true only when a distinct curve was supplied.
	/// Passing a curve equal to the algorithm, as in ("ECDSA", "ECDSA"), gives false.
	/// </summary>
	public bool HasCurve()
	{
		return !Curve.Equals(Name);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (obj == this)
		{
			return true;
		}
		// An exact runtime type match is required here, unlike the typed Equals overload, which
		// compares any CngAlgorithm argument by full name.
		if (obj.GetType() != GetType())
		{
			return false;
		}
		return Equals((CngAlgorithm)obj);
	}

	/// <summary>
	/// The hash is taken from the same FullName that Equals compares, so instances that compare
	/// equal hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		if (FullName == null)
		{
			return 0;
		}
		return FullName.GetHashCode();
	}

	/// <summary>
	/// object.Equals returns true when both sides are null and false when only one is null.
	/// Otherwise it calls the overridden Equals, so the operator never dereferences null.
	/// </summary>
	public static bool operator ==(CngAlgorithm left, CngAlgorithm right)
	{
		return object.Equals(left, right);
	}

	public static bool operator !=(CngAlgorithm left, CngAlgorithm right)
	{
		return !object.Equals(left, right);
	}

	static CngAlgorithm()
	{
		ecdhP256 = new CngAlgorithm("ECDH_P256");
		ecdhP384 = new CngAlgorithm("ECDH_P384");
		ecdhP521 = new CngAlgorithm("ECDH_P521");
		ecdsaP256 = new CngAlgorithm("ECDSA_P256");
		ecdsaP384 = new CngAlgorithm("ECDSA_P384");
		ecdsaP521 = new CngAlgorithm("ECDSA_P521");
		sha256 = new CngAlgorithm("SHA256");
		sha384 = new CngAlgorithm("SHA384");
		sha512 = new CngAlgorithm("SHA512");
		ecdhBrainpoolP256r1 = new CngAlgorithm("ECDH", "brainpoolP256r1");
		ecdhBrainpoolP384r1 = new CngAlgorithm("ECDH", "brainpoolP384r1");
		ecdhBrainpoolP512r1 = new CngAlgorithm("ECDH", "brainpoolP512r1");
		ecdsaBrainpoolP256r1 = new CngAlgorithm("ECDSA", "brainpoolP256r1");
		ecdsaBrainpoolP384r1 = new CngAlgorithm("ECDSA", "brainpoolP384r1");
		ecdsaBrainpoolP512r1 = new CngAlgorithm("ECDSA", "brainpoolP512r1");
		ecdsaSecP256k1 = new CngAlgorithm("ECDSA", "secP256k1");
		ecdhSecP256k1 = new CngAlgorithm("ECDH", "secP256k1");
		ecdsaSecP256r1 = new CngAlgorithm("ECDSA", "secP256r1");
		ecdhSecP256r1 = new CngAlgorithm("ECDH", "secP256r1");
		ecdsaSecP384r1 = new CngAlgorithm("ECDSA", "secP384r1");
		ecdhSecP384r1 = new CngAlgorithm("ECDH", "secP384r1");
		ecdsaSecP521r1 = new CngAlgorithm("ECDSA", "secP521r1");
		ecdhSecP521r1 = new CngAlgorithm("ECDH", "secP521r1");
		rsa = new CngAlgorithm("RSA");
		dsa = new CngAlgorithm("DSA");
		aes = new CngAlgorithm("AES");
	}

	/// <summary>
	/// A null or empty algorithm throws ArgumentException, while a null or empty curve means there
	/// is no curve. Name and curve must be set before BuildFullName runs, because it reads both
	/// through HasCurve.
	/// </summary>
	public CngAlgorithm(string algorithm, string curveName)
	{
		if (string.IsNullOrEmpty(algorithm))
		{
			throw new ArgumentException("algorithm");
		}
		name = algorithm;
		NullTerminatedName = Convert.ToString(algorithm) + NullTerminator;
		curve = string.IsNullOrEmpty(curveName) ? algorithm : curveName;
		NullTerminatedCurve = Convert.ToString(curve) + NullTerminator;
		FullName = BuildFullName();
	}

	public CngAlgorithm(string algorithm)
		: this(algorithm, string.Empty)
	{
	}

	/// <summary>
	/// For example, ("ECDH", "brainpoolP256r1") gives "ECDH-brainpoolP256r1", while ("RSA") gives
	/// "RSA".
	/// </summary>
	private string BuildFullName()
	{
		if (!HasCurve())
		{
			return Name;
		}
		return string.Format("{0}-{1}", (object)Name, (object)Curve);
	}
}

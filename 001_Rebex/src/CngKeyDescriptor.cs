/// <summary>
/// Holds a validated bundle of a name, an algorithm tag, the tag produced from it by
/// AlgorithmTagMapper.MapTag, a CngAlgorithm and an asymmetric key algorithm id. The constructor
/// rejects a null algorithm, an empty name and an undefined enum value. It also rejects a default
/// tag unless the algorithm equals Rsa or Dsa by full name. Private setters leave the constructor
/// as the only place values are assigned.
/// </summary>
internal class CngKeyDescriptor
{
	public string Name
	{
		get;
		private set;
	}

	public ConstantTag AlgorithmTag
	{
		get;
		private set;
	}

	public ConstantTag MappedTag
	{
		get;
		private set;
	}

	public CngAlgorithm Algorithm
	{
		get;
		private set;
	}

	public Rebex.Security.Cryptography.AsymmetricKeyAlgorithmId AsymmetricAlgorithm
	{
		get;
		private set;
	}

	public CngKeyDescriptor(string name, ConstantTag algorithmTag, CngAlgorithm algorithm, Rebex.Security.Cryptography.AsymmetricKeyAlgorithmId asymmetricKeyAlgorithmId)
	{
		if (algorithm == null)
		{
			throw new System.ArgumentNullException("bCryptAlgorithmName");
		}
		if (string.IsNullOrEmpty(name))
		{
			throw new System.ArgumentException("name");
		}
		if (algorithmTag == default(ConstantTag) && !IsRsaOrDsa(algorithm))
		{
			throw new System.ArgumentException("algorithmTag");
		}
		if (!System.Enum.IsDefined(typeof(Rebex.Security.Cryptography.AsymmetricKeyAlgorithmId), asymmetricKeyAlgorithmId))
		{
			throw new System.ArgumentException("asymmetricKeyAlgorithmId");
		}
		Name = name;
		AlgorithmTag = algorithmTag;
		Algorithm = algorithm;
		AsymmetricAlgorithm = asymmetricKeyAlgorithmId;
		MappedTag = AlgorithmTagMapper.MapTag(algorithmTag);
	}

	private static bool IsRsaOrDsa(CngAlgorithm algorithm)
	{
		if (!algorithm.Equals(CngAlgorithm.Rsa))
		{
			return algorithm.Equals(CngAlgorithm.Dsa);
		}
		return true;
	}

	public override string ToString()
	{
		return string.Format("Name: {0}", Name);
	}
}

using Rebex.Security.Cryptography;

/// <summary>
/// Describes a signature key by its algorithm and either its key information or its key length.
/// </summary>
/// <exclude />
internal class SignatureKeyInfo {
	
	
	/// <summary>
	/// Gets a value indicating whether this instance holds key information.
	/// </summary>
	/// <value>
	/// Returns true if this instance holds key information; otherwise, false.
	/// </value>
	public bool HasPublicKeyInfo {
		get {
			return this.hasPublicKeyInfo;
		}
		private set {
			this.hasPublicKeyInfo = value;
		}
	}
	
	
	/// <summary>
	/// Gets the key algorithm.
	/// </summary>
	public AsymmetricKeyAlgorithmId Algorithm {
		get {
			return this.algorithm;
		}
		private set {
			this.algorithm = value;
		}
	}
	
	
	/// <summary>
	/// Gets the key information.
	/// </summary>
	/// <value>The key information.</value>
	public NameValue KeyInfo {
		get {
			return this.keyInfo;
		}
		private set {
			this.keyInfo = value;
		}
	}
	
	
	/// <summary>
	/// Gets the length of the key.
	/// </summary>
	/// <value>The key length.</value>
	public DhKeySize KeyLengthInfo {
		get {
			return this.keyLengthInfo;
		}
		private set {
			this.keyLengthInfo = value;
		}
	}
	
	
	/// <summary>
	/// Gets a value indicating whether this instance holds the key length.
	/// </summary>
	/// <value>
	/// Returns true if this instance holds the key length; otherwise, false.
	/// </value>
	public bool HasLengthInfo {
		get {
			return this.hasLengthInfo;
		}
		private set {
			this.hasLengthInfo = value;
		}
	}
	
	#region Constructors
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="SignatureKeyInfo"/> class.
	/// </summary>
	/// <param name="algorithm">The key algorithm.</param>
	/// <param name="keyLength">Length of the key.</param>
	public SignatureKeyInfo(AsymmetricKeyAlgorithmId algorithm, DhKeySize keyLength) {
		this.Algorithm = algorithm;
		this.KeyLengthInfo = keyLength;
		this.HasLengthInfo = true;
		this.HasPublicKeyInfo = false;
	}
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="SignatureKeyInfo"/> class.
	/// </summary>
	/// <param name="algorithm">The key algorithm.</param>
	/// <param name="keyInfo">The key information.</param>
	public SignatureKeyInfo(AsymmetricKeyAlgorithmId algorithm, NameValue keyInfo) {
		this.Algorithm = algorithm;
		this.KeyInfo = keyInfo;
		this.HasPublicKeyInfo = true;
		this.HasLengthInfo = false;
	}
	#endregion
	
	#region Private Fields
	
	private bool hasPublicKeyInfo;
	
	private AsymmetricKeyAlgorithmId algorithm;
	
	private NameValue keyInfo;
	
	private DhKeySize keyLengthInfo;
	
	private bool hasLengthInfo;
	#endregion
}

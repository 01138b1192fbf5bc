/// <summary>
/// Holds the nonce and tag lengths of an AEAD cipher.
/// </summary>
/// <exclude />
internal class AeadSettings {
	
	
	/// <summary>
	/// AEAD cipher nonce length.
	/// </summary>
	/// <value>The nonce length.</value>
	public NonceLength NonceLength {
		get {
			return this.nonceLength;
		}
		private set {
			this.nonceLength = value;
		}
	}
	
	
	/// <summary>
	/// AEAD cipher tag length.
	/// </summary>
	/// <value>The tag length.</value>
	public TagLength TagLength {
		get {
			return this.tagLength;
		}
		set {
			this.tagLength = value;
		}
	}
	
	#region Constructors
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="AeadSettings"/> class.
	/// </summary>
	/// <param name="tagLength">Length of the tag.</param>
	/// <param name="nonceLength">Length of the nonce.</param>
	public AeadSettings(TagLength tagLength, NonceLength nonceLength) {
		this.TagLength = tagLength;
		this.NonceLength = nonceLength;
	}
	#endregion
	
	#region Private Fields
	
	private NonceLength nonceLength;
	
	private TagLength tagLength;
	#endregion
}

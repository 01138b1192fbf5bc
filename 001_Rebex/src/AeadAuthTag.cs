using System;
using Rebex.Utils;

/// <summary>
/// Represents a type containing AEAD authentication tag.
/// </summary>
/// <exclude />
internal struct AeadAuthTag : IEquatable<AeadAuthTag> {
	
	
	/// <summary>
	/// Gets a value indicating whether the value of this instance contains valid data.
	/// </summary>
	/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
	public bool IsValid {
		get {
			return this.isValid;
		}
	}
	
	
	/// <summary>
	/// Gets the tag.
	/// </summary>
	/// <value>The tag.</value>
	public ByteSegment<byte> TagBytes {
		get {
			return this.tagBytes;
		}
	}
	
	
	/// <summary>
	/// Gets length of AEAD tag.
	/// </summary>
	/// <value>Tag length.</value>
	public TagLength TagLength {
		get {
			return this.tagLength;
		}
	}
	
	#region Constructors
	
	
	/// <summary>
	/// Copies all elements from <paramref name="source"/> into a stored value and verifies the value
	/// has the specified tag length.
	/// </summary>
	/// <param name="source">The source.</param>
	/// <param name="tagLength">The expected tag length.</param>
	/// <exception cref="ArgumentException"><paramref name="source"/> has an invalid length.</exception>
	public AeadAuthTag(ByteSegment<byte> source, TagLength tagLength) {
		if (source.Count != tagLength)
			throw new ArgumentException("value");

		this.tagBytes = source.ToArray();
		this.tagLength = tagLength;
		this.isValid = true;
	}
	#endregion
	
	#region Public Methods
	
	
	/// <summary>
	/// Verifies that the value contains valid data.
	/// </summary>
	public void EnsureValid() {
		if (!this.IsValid)
			TlsThrowHelper.ThrowInvalidState<AeadAuthTag>();
	}
	
	
	/// <summary>
	/// Performs an implicit conversion from <see cref="AeadAuthTag"/> to <see cref="ByteSegment{T}"/>
	/// </summary>
	/// <param name="authTag">An instance of <see cref="AeadAuthTag"/>.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator ByteSegment<byte>(AeadAuthTag authTag) {
		authTag.EnsureValid();
		
		return authTag.TagBytes;
	}
	
	#region IEquatable Implementation
	
	
	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	/// <exclude />
	public bool Equals(AeadAuthTag other) {
		return this.tagBytes.Equals(other.tagBytes)
			&& this.tagLength.Equals(other.tagLength);
	}
	
	
	/// <summary>
	/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
	/// </summary>
	/// <returns>
	/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
	/// </returns>
	/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
	/// <filterpriority>2</filterpriority>
	/// <exclude />
	public override bool Equals(object obj) {
		return !object.ReferenceEquals(null, obj)
			&& obj is AeadAuthTag
			&& this.Equals((AeadAuthTag) obj);
	}
	
	
	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>
	/// A hash code for the current <see cref="T:System.Object"/>.
	/// </returns>
	/// <filterpriority>2</filterpriority>
	/// <exclude />
	public override int GetHashCode() {
		return (this.tagBytes.GetHashCode()
			* (int) 397)
			^ this.tagLength.GetHashCode();
	}
	#endregion
	#endregion
	
	#region Private Fields
	
	[ReadOnlyField]
	private ByteSegment<byte> tagBytes;
	
	[ReadOnlyField]
	private readonly TagLength tagLength;
	
	[ReadOnlyField]
	private bool isValid;
	#endregion
}

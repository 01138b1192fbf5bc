using System;
using Rebex.Utils;

/// <summary>
/// Represents an immutable value with AEAD additional data for encryption and decryption.
/// </summary>
/// <exclude />
internal struct AeadAdditionalData2 : IEquatable<AeadAdditionalData2> {
	
	
	/// <summary>
	/// Gets a value indicating whether this instance contains valid data.
	/// </summary>
	/// <value><c>true</c> if this instance contains valid data; otherwise, <c>false</c>.</value>
	public bool IsInitialized {
		get {
			return this.isInitialized;
		}
	}
	
	
	/// <summary>
	/// Gets the data.
	/// </summary>
	/// <value>The data.</value>
	public ByteSegment<byte> Data {
		get {
			return this.data;
		}
	}
	
	#region Constructors
	
	
	/// <summary>
	/// Stores <paramref name="source"/> and verifies the value has the required length.
	/// </summary>
	/// <param name="source">The source.</param>
	/// <exception cref="ArgumentException"><paramref name="source"/> has an invalid length.</exception>
	public AeadAdditionalData2(ByteSegment<byte> source) {
		if (source.Count != AeadAdditionalData2.byte_size)
			throw new ArgumentException("value");
		
		this.data = source;
		this.isInitialized = true;
	}
	#endregion
	
	#region Public Methods
	
	
	/// <summary>
	/// Verifies that the value contains valid data.
	/// </summary>
	public void EnsureInitialized() {
		if (!this.IsInitialized)
			TlsThrowHelper.ThrowInvalidState<AeadAdditionalData2>();
	}
	
	
	/// <summary>
	/// Converts an instance to <see cref="ByteSegment{T}"/>.
	/// </summary>
	/// <param name="AeadAdditionalData">An instance of <see cref="AeadAdditionalData2"/>.</param>
	/// <returns>The data of <paramref name="AeadAdditionalData"/>.</returns>
	public static implicit operator ByteSegment<byte>(AeadAdditionalData2 AeadAdditionalData) {
		AeadAdditionalData.EnsureInitialized();
		return AeadAdditionalData.Data;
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
	public bool Equals(AeadAdditionalData2 other) {
		return this.data.Equals(other.data);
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
			&& obj is AeadAdditionalData2
			&& this.Equals((AeadAdditionalData2) obj);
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
		return this.data.GetHashCode()
			* (int) 397;
	}
	#endregion
	#endregion
	
	#region Private Fields
	
	[ReadOnlyField]
	private ByteSegment<byte> data;
	
	[ReadOnlyField]
	private bool isInitialized;
	private const int byte_size = 5;
	#endregion
}

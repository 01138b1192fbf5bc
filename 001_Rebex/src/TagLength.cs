using System;
using Rebex.Utils;

/// <summary>
/// Represents an immutable value containing a length of AEAD tag.
/// </summary>
/// <remarks>The value is immutable and is wrapped to provide compile-time type safety.</remarks>
/// <exclude />
internal struct TagLength : IEquatable<TagLength> {
	
	
	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <value>The value.</value>
	public int Value {
		get {
			return this.value;
		}
		private set {
			this.value = value;
		}
	}
	#region Constructors
	
	
	/// <summary>
	/// Initializes a new instance of the <see cref="TagLength"/> struct.
	/// </summary>
	/// <param name="value">Length of the tag.</param>
	public TagLength(int value) : this() {
		this.Value = value;
	}
	#endregion
	
	#region Public Methods
	
	
	/// <summary>
	/// Performs an implicit conversion from <see cref="TagLength"/> to <see cref="Int32"/>.
	/// </summary>
	/// <param name="length">An instance of <see cref="TagLength"/>.</param>
	/// <returns>The result of the conversion.</returns>
	public static implicit operator int(TagLength length) {
		return length.Value;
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
	public bool Equals(TagLength other) {
		return this.Value == other.Value;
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
			&& obj is TagLength
			&& this.Equals((TagLength)obj);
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
		return this.Value;
	}
	#endregion
	#endregion
	
	#region Private Fields
	private int value;
	#endregion
}

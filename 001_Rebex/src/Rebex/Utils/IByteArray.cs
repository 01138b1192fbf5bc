namespace Rebex.Utils
{
  /// <summary>
  /// Represents array of bytes.
  /// </summary>
  internal
  interface IByteArray
  {
    /// <summary>
    /// Gets the length of the array.
    /// </summary>
    int Length
    {
      get;
    }

    /// <summary>
    /// Gets the byte at the specified position.
    /// </summary>
    /// <param name="index">The position of the byte to get.</param>
    /// <returns>
    /// The byte at the <paramref name="index"/>.
    /// </returns>
    byte GetByteAt( int index );
  }
}

namespace Rebex
{
  /// <summary>
  /// Base interface of loggers that support extended methods.
  /// </summary>
  internal
  interface IFormatingLogWriter : ILogWriter
  {
    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="message">The message to be written to the log output.</param>
    /// <param name="buffer"><para>An array of bytes that contains information to be recorded.</para>
    /// <note type="caution">
    /// Do not modify content of this parameter. The array object may be shared with an object
    /// ultimately using it and modifying its content might cause unexpected results.
    /// </note>
    /// </param>
    /// <param name="offset">The position inside <paramref name="buffer"/> to start writing
    /// from. Must be a value greater than or equal to zero and less than or
    /// equal to the length of the the value of the <paramref name="buffer"/> parameter.</param>
    /// <param name="length">The number of bytes inside <paramref name="buffer"/> to log.
    /// Must be a value greater than or equal to zero and the sum of
    /// <paramref name="offset"/> and <paramref name="length"/> must not be greater
    /// than the length of the value of the <paramref name="buffer"/> parameter.</param>
    void Write( LogLevel level, string message, byte[] buffer, int offset, int length );

    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="area">The subcomponent of the invoked library the
    /// message to be written is associated with.</param>
    /// <param name="message">The message to be written to the log output.</param>
    /// <param name="buffer"><para>An array of bytes that contains information to be recorded.</para>
    /// <note type="caution">
    /// Do not modify content of this parameter. The array object may be shared with an object
    /// ultimately using it and modifying its content might cause unexpected results.
    /// </note>
    /// </param>
    /// <param name="offset">The position inside <paramref name="buffer"/> to start writing
    /// from. Must be a value greater than or equal to zero and less than or
    /// equal to the length of the the value of the <paramref name="buffer"/> parameter.</param>
    /// <param name="length">The number of bytes inside <paramref name="buffer"/> to log.
    /// Must be a value greater than or equal to zero and the sum of
    /// <paramref name="offset"/> and <paramref name="length"/> must not be greater
    /// than the length of the value of the <paramref name="buffer"/> parameter.</param>
    void Write( LogLevel level, string area, string message, byte[] buffer, int offset, int length );

    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="message">The message to be written to the log output.</param>
    void Write( LogLevel level, string message );

    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="area">The subcomponent of the invoked library the
    /// message to be written is associated with.</param>
    /// <param name="message">The message to be written to the log output.</param>
    void Write( LogLevel level, string area, string message );

    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="format">A composite format string with {0}, {1}, {2}, ...
    /// placeholders for <paramref name="args"/>.</param>
    /// <param name="args">Contains zero or more objects to format.</param>
    void WriteFormat( LogLevel level, string format, params object[] args );

    /// <summary>
    /// Writes the specified message at the specified logging level to the log output.
    /// </summary>
    /// <param name="level">The detalization level of the message to be written.</param>
    /// <param name="area">The subcomponent of the invoked library the
    /// message to be written is associated with.</param>
    /// <param name="format">A composite format string with {0}, {1}, {2}, ...
    /// placeholders for <paramref name="args"/>.</param>
    /// <param name="args">Contains zero or more objects to format.</param>
    void WriteFormat( LogLevel level, string area, string format, params object[] args );
  }
}

namespace Rebex.Net
{
  /// <summary>
  /// Represents the method that will handle the TLS debug event.
  /// </summary>
  public delegate void TlsDebugEventHandler( object sender, TlsDebugEventArgs e );
}

namespace Rebex.Net
{
  /// <summary>
  /// A delegate used to handle SSH authentication requests.
  /// </summary>
  /// <param name="sender">Sender of the event.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void SshAuthenticationRequestEventHandler( object sender, SshAuthenticationRequestEventArgs e );
}

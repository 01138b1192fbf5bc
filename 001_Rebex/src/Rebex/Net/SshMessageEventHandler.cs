namespace Rebex.Net
{
  /// <summary>
  /// A delegate used to handle SshMessage.
  /// </summary>
  /// <param name="sender">Sender of the event.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void SshMessageEventHandler( object sender, SshMessageEventArgs e );
}

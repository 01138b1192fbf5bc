using System;

namespace Rebex.Net
{
  /// <summary>
  /// Delegate used to handle received SSH fingerprints.
  /// </summary>
  /// <param name="sender">Sender of the event.</param>
  /// <param name="e">Event arguments.</param>
  public delegate void SshFingerprintEventHandler( object sender, SshFingerprintEventArgs e );
}

using System;

namespace Rebex.Security.Authentication
{
  /// <summary>
  /// Usage of the credential.
  /// </summary>
  /// <exclude />
  /// <obsolete>This enum has been deprecated. Please use <see cref="SspiCredentialUse"/> instead.</obsolete>
  [System.ComponentModel.Browsable(false)]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] [ Obsolete( "This enum has been deprecated. Please use SspiCredentialUse instead." ) ]
  public enum CredentialUse
  {
    /// <summary>
    /// The credential is used by the server to authenticate the client.
    /// </summary>
    Inbound = 1,

    /// <summary>
    /// The credential is used by the client to authenticate itself to the server.
    /// </summary>
    Outbound = 2
  }
}

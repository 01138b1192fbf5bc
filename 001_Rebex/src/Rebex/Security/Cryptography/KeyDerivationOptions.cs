namespace Rebex.Security.Cryptography
{
  /// <summary>
  /// Key derivation options.
  /// </summary>
  [System.ComponentModel.Browsable(false)]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] public
  class KeyDerivationOptions : KeyDerivationParameters
  {
  }
}

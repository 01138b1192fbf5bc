/*
 * Base type for objects that turn a key pair into derived key material, using the standard dispose
 * pattern so that subclasses release their resources through one virtual method.
 */
using System;

namespace Rebex.Security.Cryptography
{
  /// <summary>
  /// Derives key material from a public/private key pair.
  /// </summary>
  public abstract class KeyMaterialDeriver : IDisposable
  {
    /// <summary>
    /// Derives key material using the specified key derivation parameters.
    /// </summary>
    /// <param name="parameters">Derivation parameters.</param>
    /// <returns>
    /// Returns the key material used to encrypt and decrypt data.
    /// </returns>
    public abstract byte[] DeriveKeyMaterial(KeyDerivationParameters parameters);

    /// <summary>
    /// The internal constructor restricts subclasses to this assembly.
    /// </summary>
    internal KeyMaterialDeriver()
    {
    }

    internal virtual void Dispose(bool disposing)
    {
    }

    ~KeyMaterialDeriver()
    {
      // The finalizer passes false, so overrides must touch managed objects only when disposing is
      // true.
      this.Dispose(false);
    }

    /// <summary>
    /// Releases all resources used by the <see cref="T:Rebex.Security.Cryptography.KeyMaterialDeriver" />.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }
  }
}

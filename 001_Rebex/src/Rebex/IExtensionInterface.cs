namespace Rebex
{
  /// <summary>
  /// Provides the ability to safely cast an object to a required interface.
  /// </summary>
  internal
  interface IExtensionInterface
  {
    /// <summary>
    /// Returns an implementation of the <typeparamref name="TInterface"/> interface.
    /// </summary>
    /// <typeparam name="TInterface">An interface to be returned.</typeparam>
    /// <returns>
    /// Reference to the object directly implementing the interface or to
    /// <i>null</i> if the interface is not directly implemented.
    /// </returns>
    TInterface GetInterface<TInterface>() where TInterface : class;
  }
}

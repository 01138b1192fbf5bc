/// <summary>
/// Resolves a service instance of reference type T.
/// </summary>
internal interface IServiceLocator {
    T Resolve<T>() where T : class;
}

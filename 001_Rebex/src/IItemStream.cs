/// <summary>
/// Disposable item stream with async writes, cancellable async reads and a bulk read of all items.
/// </summary>
internal interface IItemStream<T> : System.IDisposable {
    System.Threading.Tasks.Task WriteItemAsync(T item);
    System.Threading.Tasks.Task<T> ReadItemAsync(System.Threading.CancellationToken cancellationToken);
    T[] ReadAllItems();
}

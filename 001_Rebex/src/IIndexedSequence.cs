/// <summary>
/// Read-only indexed sequence with a count, whose indexer is named Item.
/// </summary>
internal interface IIndexedSequence<T> {
    [System.Runtime.CompilerServices.IndexerName("Item")]
    T this[int index] {
        get;
    }
    int Count {
        get;
    }

}

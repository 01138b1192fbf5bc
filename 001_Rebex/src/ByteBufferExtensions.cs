/// <summary>
/// Returns pooled byte arrays held by segments to the shared BufferPool, and lists the arrays a
/// segment holds. A segment either owns one array directly or holds child segments; the static
/// chunkSelector walks children recursively down to their arrays. Every result passes through
/// Distinct, so an array reachable by several paths is returned to the pool or listed once.
/// Delegates handed to LINQ are cached in static fields the first time they are needed. Both
/// release methods do nothing while FeatureFlags.IsEnabledByDefault is false.
/// </summary>
internal static class ByteBufferExtensions
{
    /// <summary>
    /// Built once during type initialization: an array-backed segment yields its array, and any
    /// other segment yields the arrays of all its descendants, at any depth.
    /// </summary>
    private static readonly System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>>
        chunkSelector = CreateChunkSelector();

    private static System.Func<ByteSegment<byte>, bool> isDirectChunkPredicate;

    private static System.Func<ByteSegment<byte>, byte[]> arrayProjection;

    private static System.Func<ByteSegment<byte>, bool> isCompositePredicate;

    private static System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>> compositeExpander;

    private static System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>> leafExpander;

    /// <summary>
    /// An empty segment releases nothing. An array-backed segment returns only its own array. Any
    /// other segment returns the distinct arrays found under its children.
    /// </summary>
    public static void ReleaseChunk(this ByteSegment<byte> segment)
    {
        if (!FeatureFlags.IsEnabledByDefault)
        {
            return;
        }

        if (segment.IsEmpty)
        {
            return;
        }

        if (segment.HasArray)
        {
            if (FeatureFlags.RequiresAuthentication)
            {
                // Zeroes the first Count bytes before the array goes back to the pool, so the next
                // renter does not see them; this happens only on the array-backed path.
                System.Array.Clear(segment.Array, 0, segment.Count);
            }

            BufferPool<byte>.Shared.Return(segment.Array);
            return;
        }

        ArrayUtils.ForEach(
            System.Linq.Enumerable.Distinct(System.Linq.Enumerable.SelectMany(segment.Children, chunkSelector)),
            BufferPool<byte>.Shared.Return);
    }

    /// <summary>
    /// Splits the input into two groups. Non-empty, non-composite segments give their arrays
    /// directly, and composite segments are expanded through chunkSelector. Both groups are joined
    /// and deduplicated before release, so an array that is both direct and inside a composite goes
    /// back to the pool once. Where filters over segments enumerates the input twice, so it must be
    /// a sequence that can be enumerated more than once.
    /// </summary>
    public static void ReleaseChunks(this System.Collections.Generic.IEnumerable<ByteSegment<byte>> segments)
    {
        if (!FeatureFlags.IsEnabledByDefault)
        {
            return;
        }

        // These lazy caches are not synchronized; two threads that race here each create an
        // equivalent delegate.
        if (isDirectChunkPredicate is null)
        {
            isDirectChunkPredicate = new System.Func<ByteSegment<byte>, bool>(IsDirectChunk);
        }

        var directSegments = System.Linq.Enumerable.Where(segments, isDirectChunkPredicate);

        if (arrayProjection is null)
        {
            arrayProjection = new System.Func<ByteSegment<byte>, byte[]>(GetArray);
        }

        var directArrays = System.Linq.Enumerable.Select(directSegments, arrayProjection);

        if (isCompositePredicate is null)
        {
            isCompositePredicate = new System.Func<ByteSegment<byte>, bool>(IsComposite);
        }

        var compositeSegments = System.Linq.Enumerable.Where(segments, isCompositePredicate);

        if (compositeExpander is null)
        {
            compositeExpander = new System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>>(ExpandComposite);
        }

        ArrayUtils.ForEach(
            System.Linq.Enumerable.Distinct(
                System.Linq.Enumerable.Concat(
                    directArrays,
                    System.Linq.Enumerable.SelectMany(compositeSegments, compositeExpander))),
            BufferPool<byte>.Shared.Return);
    }

    /// <summary>
    /// Returns an empty sequence for an empty segment and a one-element array for an array-backed
    /// one. Otherwise it returns a lazy, deduplicated walk of the children, evaluated when the
    /// caller enumerates it.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<byte[]> GetLeafBuffers(this ByteSegment<byte> segment)
    {
        if (segment.IsEmpty)
        {
            return System.Linq.Enumerable.Empty<byte[]>();
        }

        if (segment.HasArray)
        {
            return new[]
            {
                segment.Array
            };
        }

        var children = segment.Children;
        if (leafExpander is null)
        {
            leafExpander = new System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>>(ExpandLeaf);
        }

        return System.Linq.Enumerable.Distinct(System.Linq.Enumerable.SelectMany(children, leafExpander));
    }

    /// <summary>
    /// The local function reads recursiveSelector when it runs, not when it is created. That lets
    /// it call itself through the variable, which is assigned right after the function is declared.
    /// </summary>
    private static System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>> CreateChunkSelector()
    {
        System.Func<ByteSegment<byte>, System.Collections.Generic.IEnumerable<byte[]>> recursiveSelector = null;

        System.Collections.Generic.IEnumerable<byte[]> SelectChunks(ByteSegment<byte> n) =>
            n.HasArray
                ? SequenceFactory.ToSingleEnumerable(n.Array)
                : System.Linq.Enumerable.SelectMany(n.Children, recursiveSelector);

        recursiveSelector = SelectChunks;

        return recursiveSelector;
    }

    private static bool IsDirectChunk(ByteSegment<byte> segment) => !segment.IsEmpty && !segment.IsComposite;

    private static byte[] GetArray(ByteSegment<byte> segment) => segment.Array;

    private static bool IsComposite(ByteSegment<byte> segment) => segment.IsComposite;

    /// <summary>
    /// ExpandComposite and ExpandLeaf both forward to the same recursive chunkSelector.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<byte[]> ExpandComposite(ByteSegment<byte> segment) => chunkSelector(segment);

    private static System.Collections.Generic.IEnumerable<byte[]> ExpandLeaf(ByteSegment<byte> segment) => chunkSelector(segment);
}

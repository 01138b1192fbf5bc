/*
 * Holds a segment of parsed extensions and answers lookups by type and the total encoded length.
 * The constructor wraps FilterByType and GetCount in AsyncHelper memoize helpers. GetExtensions,
 * HasExtension and GetExtensionsLength all call through those wrapped delegates. Create returns a
 * shared empty collection when the segment is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal class ExtensionCollection : IExtensionCollection
{
    [ReadOnlyField] private ByteSegment<Extension> readOnlyExtensions;


    public ExtensionCollection(ByteSegment<Extension> readOnlyExtensions)
    {
        this.readOnlyExtensions = readOnlyExtensions;

        collection_getterTypeFunc = FilterByType;
        collection_getterTypeFunc = AsyncHelper.MemoizeExtensionEnumerate(collection_getterTypeFunc);

        collection_intTypeFunc = GetCount;
        collection_intTypeFunc = AsyncHelper.MemoizeInt(collection_intTypeFunc);
    }


    public ByteSegment<Extension> Extensions => readOnlyExtensions;


    public static IExtensionCollection Empty => emptyDictionary;


    public IEnumerable<Extension> GetExtensions(ExtensionType extensionType)

    {
        return collection_getterTypeFunc.Invoke(extensionType);
    }

    public int GetExtensionsLength()
    {
        return collection_intTypeFunc.Invoke();
    }

    public bool HasExtension(ExtensionType extensionType)

    {
        return GetExtensions(extensionType).Any();
    }

    /// <summary>
    /// ToArray takes a snapshot, so enumerating the result again does not re-run the filter.
    /// </summary>
    public IEnumerable<Extension> FilterByType(ExtensionType extensionType)
    {
        return readOnlyExtensions.Where(e => e.Type == extensionType).ToArray();
    }


    public static IExtensionCollection Create(
        ByteSegment<Extension> extensions)
    {
        if (!extensions.IsNull)
        {
            return new ExtensionCollection(extensions);
        }
        return Empty;
    }

    /// <summary>
    /// Sums each extension's GetLength, which already includes its type bytes: two delegate-backed
    /// extensions with bodies of 4 and 0 give 8 + 4 = 12.
    /// </summary>
    private int GetCount()
    {
        int result = readOnlyExtensions.Aggregate(0, (workingIntermediateResult, tlsExtension) => workingIntermediateResult + tlsExtension.GetLength());
        return result;
    }


    /// <summary>
    /// One instance shared by every empty collection.
    /// </summary>
    private static IExtensionCollection emptyDictionary = new EmptyExtensions();

    private readonly Func<ExtensionType, IEnumerable<Extension>> collection_getterTypeFunc;
    private readonly Func<int> collection_intTypeFunc;

    #region Nested type: EmptyExtensions

    /// <summary>
    /// Answers every query as if no extensions were present, returning a default segment, an empty
    /// sequence, zero and false.
    /// </summary>
    private class EmptyExtensions : IExtensionCollection
    {
        public ByteSegment<Extension> Extensions => default(ByteSegment<Extension>);

        public IEnumerable<Extension> GetExtensions(ExtensionType extensionType)

        {
            return Enumerable.Empty<Extension>();
        }

        public int GetExtensionsLength()
        {
            return 0;
        }

        

        public bool HasExtension(ExtensionType extensionType)
        {
            return false;
        }
    }

    #endregion
}

/*
 * Wraps a sequence of nested lookup factories in a new LookupChain.
 */
using System;
using System.Collections.Generic;

internal static class ProviderFactory
{
    public static LookupChain<T> CreateProvider<T>(IEnumerable<Func<string, Func<string, T>>> lookups)
    {
        return new LookupChain<T>(lookups);
    }
}

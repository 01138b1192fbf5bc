/*
 * Expands KeySizes ranges into the individual sizes they allow, for a single range or for a whole
 * table flattened in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

internal static class KeySizesExtensions {
	public static IEnumerable<int> EnumerateLegalSizes(this KeySizes keySizes) {
		return EnumerateSizes(keySizes);
	}
	public static IEnumerable<int> EnumerateAllLegalSizes(this IEnumerable<KeySizes> keySizesCollection) {
		if (keySizesCollection == null)
			throw new ArgumentNullException("keySizesCollection");
		return keySizesCollection.SelectMany(EnumerateLegalSizes);
	}
	static IEnumerable<int> EnumerateSizes(KeySizes keySizes) {
		// Inside an iterator this null check runs only when enumeration starts, unlike the
		// immediate check in EnumerateAllLegalSizes.
		if (keySizes == null)
			throw new ArgumentNullException("keySizes");
		int size = keySizes.MinSize;
		while (size <= keySizes.MaxSize) {
			yield return size;
			// A zero or negative step yields MinSize alone, e.g. (64, 64, 0) gives just 64; a
			// MinSize above MaxSize yields nothing.
			if (keySizes.SkipSize <= 0)
				yield break;
			size = size + keySizes.SkipSize;
		}
	}
}

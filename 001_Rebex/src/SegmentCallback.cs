/*
 * Synchronous callback that takes an array segment and returns an int.
 */
using System;

internal delegate int SegmentCallback<T>(System.ArraySegment<T> segment);

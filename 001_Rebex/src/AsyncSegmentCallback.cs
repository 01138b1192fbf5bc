/*
 * Asynchronous callback that takes an array segment and yields an int.
 */
using System;
using System.Threading.Tasks;

internal delegate Task<int> AsyncSegmentCallback<T>(System.ArraySegment<T> segment);

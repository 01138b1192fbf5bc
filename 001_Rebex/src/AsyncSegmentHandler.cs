/*
 * Asynchronous handler that takes an array segment and yields an int.
 */
using System;
using System.Threading.Tasks;

internal delegate Task<int> AsyncSegmentHandler<T>(System.ArraySegment<T> segment);

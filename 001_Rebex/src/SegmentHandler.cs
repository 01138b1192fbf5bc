/*
 * Synchronous handler that takes an array segment and returns an int.
 */
using System;

internal delegate int SegmentHandler<T>(System.ArraySegment<T> segment);

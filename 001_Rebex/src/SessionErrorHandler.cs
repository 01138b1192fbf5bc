/*
 * Receives a log, a session object id and an exception, and returns a bool.
 */
using System;

internal delegate bool SessionErrorHandler(ILogSink log, int sessionObjectId, Exception error);

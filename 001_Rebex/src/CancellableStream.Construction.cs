using System;
using System.IO;
using System.Threading;

// The constructor of CancellableStream.cs that its three-argument constructor calls.
internal partial class CancellableStream
{
    /// <summary>
    /// Wraps <paramref name="inner"/> (closed on dispose unless <paramref name="leaveOpen"/>);
    /// cancelling <paramref name="cancellation"/> makes the calls throw what
    /// <paramref name="exceptionFactory"/> builds.
    /// </summary>
    public CancellableStream(Stream inner, bool leaveOpen, CancellationTokenSource cancellation, Func<Exception, Exception> exceptionFactory)
        : base(inner, leaveOpen)
    {
        this.cancellation = cancellation;
        this.exceptionFactory = exceptionFactory;
    }
}

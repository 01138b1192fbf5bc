/*
 * Runs one pipeline stage over Tls13Result messages. An incoming error passes straight through as
 * a one-item error output, while a successful value goes to the base SequenceNode processing with
 * the stage's process delegate. The constructors accept process delegates that take or return
 * either raw values or Tls13Result wrappers, with or without an ISessionContext. Adapt turns each
 * one into the wrapped three-argument shape the base expects, using WrapTaskAsync to lift raw
 * outputs. Exceptions caught while awaiting processing are logged, reported to the input's retry
 * policy and turned into a single error output, so callers get a result instead of an exception.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Threading.Tasks;

internal class DataflowRequestProcessor<TIn, TOut, TContext> : SequenceNode<Tls13Result<TIn>, Tls13Result<TOut>, TContext>
{
    /// <summary>
    /// The node's Label fills {0}; this text is thrown when the policy's ResultTask has already
    /// completed before a value is processed.
    /// </summary>
    public const string PartialProcessingMessage = "Request processed only partially by dataflow ({0}).";

    /// <summary>
    /// LogError passes the retry policy as {0} and the exception as {1}, so they are written on
    /// separate lines.
    /// </summary>
    public const string ProcessingErrorMessage = "An error occurred during processing request: {0}\n{1}";

    /// <summary>
    /// This constructor and the next three take a delegate already in wrapped Tls13Result form and
    /// hand it to the base unchanged; every constructor here ends up starting the node in
    /// OpenState.Reading.
    /// </summary>
    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : base(process, OpenState.Reading, handlers)
    {
    }

    /// <summary>
    /// The filter receives the whole Tls13Result together with the session context and is forwarded
    /// to the base as it is.
    /// </summary>
    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : base(process, OpenState.Reading, filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : base(process, OpenState.Reading, filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : base(process, OpenState.Reading, handlers)
    {
    }

    /// <summary>
    /// The remaining constructors accept delegates over raw TIn or raw TOut or both. Adapt converts
    /// each one to the wrapped three-argument form and chains to a constructor above, so a null
    /// process throws ArgumentNullException while the object is still being constructed.
    /// </summary>
    public DataflowRequestProcessor(Func<TIn, TContext, Task<ChannelResult<TContext, TOut>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, Task<ChannelResult<TContext, TOut>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, Task<ChannelResult<TContext, TOut>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, Task<ChannelResult<TContext, TOut>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), handlers)
    {
    }

    public DataflowRequestProcessor(Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process, Func<Tls13Result<TIn>, ISessionContext, bool> filter, params IRequestHandler<Tls13Result<TOut>>[] handlers)
        : this(Adapt(process), filter, handlers)
    {
    }

    /// <summary>
    /// Chooses by the message's state. An error becomes an already-completed single-error result
    /// without calling process, and a value goes through ProcessPartialAsync to the base.
    /// Exceptions raised while awaiting that task are converted below, so the result holds either
    /// the base outputs or exactly one error item, each carrying context.
    /// </summary>
    protected override async Task<ChannelResult<TContext, Tls13Result<TOut>>> ProcessRequestAsync(NodeInput<Tls13Result<TIn>> input, TContext context)
    {
        ChannelResult<TContext, Tls13Result<TOut>> result = null;
        IRetryPolicy policy = input.Context.Policy;
        ILogSink logger = input.Context.Logger;
        Tls13Result<TIn> message = input.Value;
        Task<ChannelResult<TContext, Tls13Result<TOut>>> innerTask = message.Match<Task<ChannelResult<TContext, Tls13Result<TOut>>>>(
            error => CreateErrorResult(error, context),
            value =>
            {
                // If the policy's ResultTask has already completed, the request is refused with a
                // Tls13Exception that names this node's Label and carries that task's exception.
                // This check and the cancellation check below throw while Match runs, before the
                // try block, so they fault the returned task instead of producing an error result.
                if (policy.ResultTask.IsCompleted)
                {
                    throw new Tls13Exception(StringFormatter.Format(PartialProcessingMessage, new object[] { Label }), policy.ResultTask.Exception);
                }
                policy.CancelToken.ThrowIfCancellationRequested();
                return ProcessPartialAsync(input, context);
            });
        Tls13Error failure = null;
        try
        {
            // Exceptions from the base processing surface here, inside the try, which is what lets
            // the catch blocks turn them into an error item.
            result = await innerTask.ConfigureAwait(false);
        }
        catch (Tls13Exception ex)
        {
            LogError(logger, ex, policy);
            // Keeps the exception's Details and attaches the exception itself as the cause; the
            // false flag is passed to Tls13Error unchanged.
            failure = new Tls13Error(ex.Details, (Maybe<Exception>)ex, false);
            // Each catch follows the same order: log the failure, let the policy react to the
            // exception, then record the error that becomes the output.
            policy.Handle(ex);
        }
        catch (InsufficientDataException ex)
        {
            LogError(logger, ex, policy);
            // A short read is reported as a decode error: the message and the original exception
            // are wrapped in DecodeErrorException, which is then converted explicitly to
            // Tls13Error.
            failure = (Tls13Error)new DecodeErrorException(ex.Message, ex);
            policy.Handle(ex);
        }
        catch (Exception ex)
        {
            LogError(logger, ex, policy);
            // Any other exception goes through the explicit conversion to Tls13Error; C# requires
            // this general catch to stay after the two specific ones.
            failure = (Tls13Error)ex;
            policy.Handle(ex);
        }
        // failure is set only when a catch ran; its error is cast to a deferred Tls13Result<TOut>
        // and returned as the single output, with the original context as state.
        if (failure != null)
        {
            result = ResultBuilder.FromSingle<Tls13Result<TOut>, TContext>(context, ObservableExtensions.CastToDeferred<TOut>(failure));
        }
        // On success this is the value taken from the awaited task, not the initial null.
        return result;
    }

    private static void LogError(ILogSink logger, Exception error, IRetryPolicy policy)
    {
        // Written at Error level under the TLS category, with the policy and the exception as the
        // two format arguments.
        LogHelper.Write(logger, Rebex.LogLevel.Error, "TLS", ProcessingErrorMessage, new object[] { policy, error });
    }

    private static Task<ChannelResult<TContext, Tls13Result<TOut>>> CreateErrorResult(Tls13Error error, TContext context)
    {
        // Returns an already-completed task, so an incoming error does no asynchronous work and
        // never reaches the process delegate.
        return TaskExtensions2.FromResult<ChannelResult<TContext, Tls13Result<TOut>>>(ResultBuilder.FromSingle<Tls13Result<TOut>, TContext>(context, ObservableExtensions.CastToDeferred<TOut>(error)));
    }

    private async Task<ChannelResult<TContext, Tls13Result<TOut>>> ProcessPartialAsync(NodeInput<Tls13Result<TIn>> input, TContext context)
    {
        // Hands the untouched input to the SequenceNode processing, which holds the delegate given
        // at construction.
        ChannelResult<TContext, Tls13Result<TOut>> result = await base.ProcessRequestAsync(input, context).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// The returned lambda ignores the session and reads message.Value, so the delegate sees only
    /// the unwrapped input.
    /// </summary>
    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<TIn, TContext, Task<ChannelResult<TContext, TOut>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => WrapTaskAsync(process(message.Value, context));
    }

    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => WrapTaskAsync(process(message.Value, context, session));
    }

    /// <summary>
    /// When the delegate already returns Tls13Result outputs, no wrapping is needed and its task is
    /// returned directly.
    /// </summary>
    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<TIn, TContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => process(message.Value, context);
    }

    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<TIn, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => process(message.Value, context, session);
    }

    /// <summary>
    /// These two overloads pass the whole Tls13Result input through but still need WrapTaskAsync
    /// because their outputs are raw.
    /// </summary>
    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<Tls13Result<TIn>, TContext, Task<ChannelResult<TContext, TOut>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => WrapTaskAsync(process(message, context));
    }

    private static Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, Tls13Result<TOut>>>> Adapt(Func<Tls13Result<TIn>, TContext, ISessionContext, Task<ChannelResult<TContext, TOut>>> process)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        return (message, context, session) => WrapTaskAsync(process(message, context, session));
    }

    private static async Task<ChannelResult<TContext, Tls13Result<TOut>>> WrapTaskAsync(Task<ChannelResult<TContext, TOut>> innerTask)
    {
        ChannelResult<TContext, TOut> result = await innerTask.ConfigureAwait(false);
        // Keeps the raw result's State and maps each output through ToDeferred, so Select produces
        // one wrapped item per raw output.
        return ResultBuilder.FromMany<Tls13Result<TOut>, TContext>(result.State, result.Outputs.Select(value => ObservableExtensions.ToDeferred<TOut>(value)));
    }
}

#pragma warning restore 1591

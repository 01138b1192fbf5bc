/*
 * Drives a client handshake as a dataflow stage. SendMessage installs one shared completion task
 * and pushes a start message into the handshake message node. Results that reach the wrapped
 * ActionNode are routed to ReceiveHandshakeMessageAsync, where each state transition stores any
 * certificate chain and cipher, advances the profile state and may complete or fault the shared
 * completion. After that completion finishes, further transitions only contribute resumable
 * sessions. FlushAsync or Dispose stops and drains the node, then marks the object disposed, after
 * which every member guarded by EnsureInitialized throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rebex;
using Rebex.Net;
using Rebex.Security.Certificates;

internal class TlsHandshakeController : ITlsConnection, ICertificateReceiver, IProtocolClient, ICipherReceiver, IDisposable, IFlushable, IPipelineStage<Tls13Result<StateTransition>, Unit>, IRequestHandler<Tls13Result<StateTransition>>, IOperation
{
    public const string ErrorStartingHandshakeMessage = "Could not start handshake. Handshake dataflow node rejected initial message.";

    public const string HandshakeTaskNotAvailableMessage = "Handshake task is not available. Use method StartHandshakeAsync first!";

    public const string HandshakeFailedMessage = "Handshake failed.";

    private const string NodeLabel = "DataflowHandshakeController";

    /// <summary>
    /// Shared completion of the handshake. It stays null until SendMessage installs it, and only
    /// the first caller's instance is ever installed, because the single write is conditional on
    /// the slot being null.
    /// </summary>
    private readonly AtomicReference<Counted<object>> handshakeCompletion;

    /// <summary>
    /// Set in the constructor and reset only during shutdown; it is handed to the surrogate
    /// together with both completion callbacks.
    /// </summary>
    private readonly ErrorPropagation errorPropagation;

    /// <summary>
    /// One-shot flag shared by Stop and Fail: whichever sets it first is the only call that
    /// forwards to the node.
    /// </summary>
    private readonly ErrorPropagation stopPropagation;

    private readonly IRequestHandler<Tls13Result<HandshakeMessage>> handshakeMessageNode;

    private readonly SurrogateNode<Tls13Result<StateTransition>> node;

    private readonly ITlsSocket channel;

    private volatile bool disposed;

    private CertificateProfile state;

    /// <summary>
    /// Countdown used by ConsumeRetry; null means it is reloaded from the session policy on the
    /// next call.
    /// </summary>
    private int? remainingRetries;

    /// <summary>
    /// Starts as a completed task holding None and is replaced whenever a transition carries
    /// certificates, so callers get the chain current at the time they ask.
    /// </summary>
    private Task<Maybe<CertificateChain>> certificateChainTask;

    private readonly SyncList<ResumableSession> sessions;

    private Maybe<TlsCipher> cipher;

    private static readonly Task<Maybe<CertificateChain>> EmptyCertificateChainTask = TaskUtilities.FromResult(Maybe<CertificateChain>.None);

    public TlsHandshakeController(ITlsSocket tlsDataFlowChannel, IRequestHandler<Tls13Result<HandshakeMessage>> handshakeMessageNode)
    {
        if (tlsDataFlowChannel == null)
        {
            throw new ArgumentNullException("tlsDataFlowChannel");
        }
        if (handshakeMessageNode == null)
        {
            throw new ArgumentNullException("handshakeMessageNode");
        }
        channel = tlsDataFlowChannel;
        this.handshakeMessageNode = handshakeMessageNode;
        errorPropagation = new ErrorPropagation();
        errorPropagation.TrySet();
        // The node runs ReceiveHandshakeMessageAsync for each incoming result. When the node
        // completes normally or with an exception, CompleteHandshakeAsync feeds one final
        // internal-error result back into it.
        node = NodeExtensions.WithSurrogate(new ActionNode<Tls13Result<StateTransition>>(ReceiveHandshakeMessageAsync, OpenState.Reading)
        {
            Label = NodeLabel
        }, () => CompleteHandshakeAsync(Maybe<Exception>.None), (Exception exception) => CompleteHandshakeAsync(exception), errorPropagation);
        // Profile0 is the starting point that UpdateHandshakeCompletion later compares against its
        // success and failure profiles.
        state = CertificateProfile.Profile0;
        handshakeCompletion = new AtomicReference<Counted<object>>();
        disposed = false;
        stopPropagation = new ErrorPropagation();
        remainingRetries = default(int?);
        certificateChainTask = EmptyCertificateChainTask;
        sessions = new SyncList<ResumableSession>();
        cipher = MaybeFactory.None<TlsCipher>();
    }

    public virtual Task<CertificateProfile> ReadCertificates()
    {
        EnsureInitialized();
        // Returns the profile reached so far, not a wait for the final one.
        return TaskExtensions2.FromResult(state);
    }

    public virtual Task SendMessage(HandshakeSettings handshakeSettings)
    {
        EnsureInitialized();
        if (handshakeSettings == null)
        {
            throw new ArgumentNullException("handshakeSettings");
        }
        // Fast path: once a handshake exists, every later caller shares its task and the new
        // settings are ignored.
        Counted<object> completion = handshakeCompletion.Value;
        if (completion != null)
        {
            return completion.Task;
        }
        // Compare-and-set settles a race between concurrent callers; the loser returns the
        // winner's task, so PerformHandshakeAsync runs only once.
        if (!handshakeCompletion.TrySetIf(new Counted<object>(), (Counted<object> current, Counted<object> proposed) => current == null))
        {
            return handshakeCompletion.Value.Task;
        }
        return PerformHandshakeAsync(handshakeSettings);
    }

    public Task<Maybe<CertificateChain>> GetCertificateChainAsync()
    {
        EnsureInitialized();
        return certificateChainTask;
    }

    public Task<Maybe<TlsCipher>> GetNegotiatedCipherAsync()
    {
        EnsureInitialized();
        // Stays None until a transition carries cipher candidates.
        return TaskExtensions2.FromResult(cipher);
    }

    public virtual void Start()
    {
        EnsureInitialized();
        node.Start();
    }

    public virtual void Stop()
    {
        EnsureInitialized();
        try
        {
            // Faults any pending handshake with the generic failure before the node is stopped, so
            // awaiters of Closing get a result.
            FailHandshake(null);
            if (stopPropagation.TrySet())
            {
                node.Stop();
            }
        }
        catch (Exception exception)
        {
            FailHandshake(exception);
        }
    }

    public virtual void Fail(Exception exception)
    {
        EnsureInitialized();
        try
        {
            if (stopPropagation.TrySet())
            {
                node.Fail(exception);
            }
        }
        catch (Exception failure)
        {
            FailHandshake(failure);
        }
    }

    public virtual Task Execute(Tls13Result<StateTransition> result, ISessionContext context)
    {
        EnsureInitialized();
        return node.Execute(result, context);
    }

    public virtual bool TryExecute(Tls13Result<StateTransition> result, ISessionContext context)
    {
        EnsureInitialized();
        return node.TryExecute(result, context);
    }

    public async Task FlushAsync()
    {
        await TaskExtensions2.ConfigureAwait(ShutdownHandshakeAsync(), false);
    }

    /// <summary>
    /// No target is stored; the call only checks for disposal.
    /// </summary>
    public void Attach(IRequestHandler<Unit> target)
    {
        EnsureInitialized();
    }

    public void Dispose()
    {
        // Blocks the calling thread until the whole shutdown sequence in FlushAsync has run.
        FlushAsync().Wait();
    }

    protected virtual void EnsureInitialized()
    {
        if (disposed)
        {
            TlsThrowHelper.ThrowDisposed(GetType());
        }
    }

    public string Label
    {
        get
        {
            EnsureInitialized();
            return node.Label;
        }
        set
        {
            EnsureInitialized();
            node.Label = value;
        }
    }

    public Task Closing
    {
        get
        {
            EnsureInitialized();
            Counted<object> completion = handshakeCompletion.Value;
            if (completion != null)
            {
                return completion.Task;
            }
            // Thrown until SendMessage has installed the completion.
            throw new InvalidOperationException("Handshake task is not available. Use method StartHandshakeAsync first!");
        }
    }

    public Task Completion
    {
        get
        {
            EnsureInitialized();
            // This is the node's own lifetime, separate from the handshake outcome exposed by
            // Closing.
            return node.CompletionTask;
        }
    }

    public System.Collections.Generic.IEnumerable<IOperation> Children
    {
        get
        {
            EnsureInitialized();
            return Enumerable.Empty<IOperation>();
        }
    }

    public Task<ByteSegment<ResumableSession>> ReceiveRecords()
    {
        EnsureInitialized();
        // Exposes the sessions collected from transitions that arrived after the handshake
        // finished; shutdown empties the list.
        return TaskExtensions2.FromResult(ArrayExtensions.ToSlice(sessions.ToArray()));
    }

    public override string ToString()
    {
        EnsureInitialized();
        return string.Format("{0} : {1}", new object[]
        {
            Label,
            node
        });
    }

    /// <summary>
    /// The order matters: stopping first faults any pending handshake, then the node is run to its
    /// end before the sessions are cleared. Disposed is set last because Stop calls
    /// EnsureInitialized, which would throw if the flag were already set.
    /// </summary>
    protected virtual async Task ShutdownHandshakeAsync()
    {
        AsyncHelper.SafeInvoke(Stop);
        errorPropagation.TryReset();
        await TaskExtensions2.ConfigureAwait(AsyncHelper.SafeInvokeAsync(node.RunAsync), false);
        sessions.Clear();
        disposed = true;
    }

    private async Task CompleteHandshakeAsync(Maybe<Exception> exception)
    {
        // Exception is None when the node finished normally.
        await TaskExtensions2.ConfigureAwait(node.Execute((Tls13Result<StateTransition>)Tls13Error.InternalErrorFromException(exception), DefaultContext.Instance), false);
    }

    private async Task PerformHandshakeAsync(HandshakeSettings settings)
    {
        // The context read from the channel is used for both the admission check and the execution
        // of the start message.
        ISessionContext context = await TaskExtensions2.ConfigureAwait2(channel.ReadMessage(), false);
        Tls13Result<HandshakeMessage> message = ObservableExtensions.ToDeferred<HandshakeMessage>(new ClientStartHandshakeMessage(settings));
        // A rejection faults the task returned here without touching the shared completion.
        if (!handshakeMessageNode.TryExecute(message, context))
        {
            throw new Tls13Exception2("Could not start handshake. Handshake dataflow node rejected initial message.");
        }
        try
        {
            await TaskExtensions2.ConfigureAwait(handshakeMessageNode.Execute(message, context), false);
        }
        catch (Exception exception)
        {
            // Send errors go into the shared completion, which is awaited next, so the caller sees
            // the handshake outcome either way.
            FailHandshake(exception);
        }
        await TaskExtensions2.ConfigureAwait2(handshakeCompletion.Value.Task, false);
    }

    private async Task ReceiveHandshakeMessageAsync(Tls13Result<StateTransition> result, ISessionContext context)
    {
        try
        {
            EnsureInitialized();
            // After the handshake has finished, results are only searched for session tickets;
            // before that, errors and transitions take separate paths.
            if (handshakeCompletion.Value.Task.IsCompleted)
            {
                await TaskExtensions2.ConfigureAwait(CollectTickets(result), false);
            }
            else
            {
                Func<Tls13Error, Task> onError = (Tls13Error error) => HandleHandshakeResultAsync(error, context.Policy);
                Func<StateTransition, Task> onTransition = (StateTransition transition) => ProcessMessageAsync(transition, context);

                await TaskExtensions2.ConfigureAwait(result.Match(onError, onTransition), false);
            }
        }
        catch (Exception exception)
        {
            // Errors are logged through the context's logger and then recorded as the handshake's
            // outcome instead of escaping the node.
            LogHelper.Write(context.Logger, LogLevel.Error, "TLS", "An error occurred during handshake: {0}", exception);
            FailHandshake(exception);
        }
    }

    private Task CollectTickets(Tls13Result<StateTransition> result)
    {
        // Errors, and transitions without a ticket, are ignored.
        result.Switch(delegate(Tls13Error error)
        {
        }, delegate(StateTransition transition)
        {
            transition.Tickets.Switch(delegate(ResumableSession session)
            {
                sessions.Add(session);
            }, delegate()
            {
            });
        });
        return TaskUtilities.CompletedTask;
    }

    private async Task ProcessMessageAsync(StateTransition transition, ISessionContext context)
    {
        try
        {
            // The certificate chain and cipher are stored before the state advances, so they are
            // already visible when UpdateHandshakeCompletion completes the handshake.
            CertificateProfile nextState = transition.NextState;
            await TaskExtensions2.ConfigureAwait(StoreCertificateChainAsync(transition), false);
            await TaskExtensions2.ConfigureAwait(StoreCipher(transition), false);
            state = nextState;
            UpdateHandshakeCompletion();
            // If this transition finished the handshake, its tickets are kept as well; otherwise
            // the retry counter decides whether to ask the channel for more data.
            if (Closing.IsCompleted)
            {
                await TaskExtensions2.ConfigureAwait(CollectTickets(transition), false);
            }
            else if (ConsumeRetry(context))
            {
                await TaskExtensions2.ConfigureAwait2(((IStreamSender)channel).ReceiveAsync(WriteMode.Default), false);
            }
        }
        catch (Exception exception)
        {
            FailHandshake(exception);
        }
    }

    private Task StoreCipher(StateTransition transition)
    {
        bool hasCipher = transition.CipherCandidates.HasValue;
        if (hasCipher)
        {
            cipher = transition.CipherCandidates;
        }
        return TaskUtilities.CompletedTask;
    }

    private async Task StoreCertificateChainAsync(StateTransition transition)
    {
        Maybe<CertificateChain> certificates = transition.Certificates;
        // A transition without certificates leaves the earlier chain in place.
        if (!certificates.HasValue)
        {
            return;
        }
        await TaskExtensions2.ConfigureAwait2(certificateChainTask, false);
        certificateChainTask = TaskUtilities.FromResult(certificates);
    }

    /// <summary>
    /// Returns true once every MaxRetries calls. With MaxRetries 3 the counter goes 2 (false), 1
    /// (false), 0 (true, reset to null), then reloads to 3 on the next call. MaxRetries 1 makes
    /// every call true. A null value keeps every call false. With 0 the counter counts down through
    /// negative numbers and never hits zero again, and the checked block throws once it passes
    /// int.MinValue.
    /// </summary>
    private bool ConsumeRetry(ISessionContext context)
    {
        checked
        {
            if (!remainingRetries.HasValue)
            {
                remainingRetries = context.Policy.MaxRetries;
            }
            int? num = remainingRetries;
            remainingRetries = ((!num.HasValue) ? null : new int?(num.GetValueOrDefault() - 1));
            if (remainingRetries.GetValueOrDefault() != 0 || !remainingRetries.HasValue)
            {
                return false;
            }
            remainingRetries = default(int?);
            return true;
        }
    }

    private void UpdateHandshakeCompletion()
    {
        // Profiles 8 and 18 complete the handshake successfully, and profiles 9 and 19 fault it
        // with the generic failure; any other profile leaves it pending.
        switch (state)
        {
            case CertificateProfile.Profile8:
            case CertificateProfile.Profile18:
                handshakeCompletion.Value.TrySetResult(null);
                break;
            case CertificateProfile.Profile9:
            case CertificateProfile.Profile19:
                FailHandshake(null);
                break;
        }
    }

    private async Task HandleHandshakeResultAsync(Tls13Error error, IRetryPolicy policy)
    {
        try
        {
            // On a timeout the policy's task is awaited first, so the failure is recorded only
            // after that wait.
            if (StepExtensions.IsTimeout(error))
            {
                await TaskExtensions2.ConfigureAwait2(AsyncHelper.SafeInvokeResultAsync(() => policy.ResultTask), false);
            }
            Maybe<Exception> exception = error.Exception;
            Maybe<TlsAlert> alert = error.Alert;
            Func<TlsAlert, string> describeAlert = (TlsAlert value) => value.ToString();
            Func<string> defaultMessage = () => "Handshake failed.";
            // Uses the error's own exception when it has one; otherwise it builds one from the
            // alert text or, with no alert, the generic message.
            Exception failure = exception.ValueOr(new Tls13Exception(alert.Match(describeAlert, defaultMessage)));
            FailHandshake(failure);
        }
        catch (Exception exception)
        {
            FailHandshake(exception);
        }
    }

    private void FailHandshake(Exception exception)
    {
        Counted<object> completion = handshakeCompletion.Value;
        // Does nothing before SendMessage or after the handshake has finished, so only the first
        // outcome is kept.
        if (completion == null || completion.Task.IsCompleted)
        {
            return;
        }
        if (exception != null)
        {
            // A non-null cause goes to the throw helper before the completion is faulted with a
            // Tls13Exception2 wrapping that cause.
            TlsThrowHelper.ThrowUnwrappedWithMessage("Handshake task completed - exception: ", exception);
        }
        Tls13Exception2 failure = new Tls13Exception2("Handshake failed.", exception);
        handshakeCompletion.Value.TrySetException(failure);
    }
}

/*
 * Queues items written through Execute in an input buffer, and a background loop passes each to
 * the abstract ProcessAsync along with a state value carried over from the previous item, reports
 * the outcome to the item's session context and forwards the outputs to the next nodes that accept
 * them. Lifecycle is an integer changed only by compare-and-swap: 1 after construction, 7 then 2
 * during Start, 6 after a loop failure, 3 then 4 during shutdown. Start must come before Execute;
 * Stop and Fail cancel the loop, then release leftover items, dispose the buffer, pass the stop or
 * fault to next nodes and complete Completion.
 */
using System.Linq;
using System.Threading.Tasks;

internal abstract class PropagatorBlockBase<TInput, TOutput, TState>
    : DataflowNodeBase, IPipelineStage<TInput, TOutput>, IRequestHandler<TInput>, IOperation
{
    /// <summary>
    /// Decides in TryExecute whether a running node accepts an item; the constructor substitutes
    /// AcceptAll for a null filter.
    /// </summary>
    private readonly System.Func<TInput, ISessionContext, bool> predicate;

    /// <summary>
    /// Backs Completion; Stop sets its result and Fail sets its exception, each only after the loop
    /// task has ended.
    /// </summary>
    private readonly System.Threading.Tasks.TaskCompletionSource<object> completionSource;

    /// <summary>
    /// When Reading, Execute accepts items in any state except 1, and a single Stop can shut down a
    /// running node regardless of the start count.
    /// </summary>
    private readonly OpenState openState;

    private readonly System.Func<string> nameFactory;

    /// <summary>
    /// Cancelled by Shutdown; the main loop checks its token to stop reading the input buffer.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource cancellationSource;

    private readonly int id;

    /// <summary>
    /// Nodes that receive outputs, and to which Start, Stop and Fail are passed on.
    /// </summary>
    private readonly SyncList<IRequestHandler<TOutput>> nextNodes;

    private string label;

    /// <summary>
    /// Task of the main loop, set by StartProcessing and awaited by Shutdown through WhenDone.
    /// </summary>
    private System.Threading.Tasks.Task processingTask;

    /// <summary>
    /// Counts Start calls so that each needs a matching Stop; see TryBeginShutdown.
    /// </summary>
    private int startCount;

    /// <summary>
    /// Lifecycle state, read through ReadState and changed only through TryTransition.
    /// </summary>
    private int state;

    /// <summary>
    /// Completed by Start, with success or with its error; the main loop awaits it before reading
    /// any input.
    /// </summary>
    private System.Threading.Tasks.TaskCompletionSource<object> drainSource;

    private IItemStream<NodeInput<TInput>> inputBuffer;

    /// <summary>
    /// Processes one item with the state returned for the previous item (default(TState) for the
    /// first) and returns the outputs to forward plus the state for the next item.
    /// </summary>
    protected abstract System.Threading.Tasks.Task<ChannelResult<TState, TOutput>> ProcessAsync(NodeInput<TInput> input, TState argument);

    protected PropagatorBlockBase(System.Func<TInput, ISessionContext, bool> filter, OpenState openState, params IRequestHandler<TOutput>[] nextNodes)
    {
        if (nextNodes == null) {
            throw new System.ArgumentNullException("nextNodes");
        }
        this.openState = openState;
        // An unset (default) open state falls back to Writing.
        if (this.openState == default(OpenState)) {
            this.openState = OpenState.Writing;
        }
        System.Func<TInput, ISessionContext, bool> effectivePredicate = filter;
        if (filter == null) {
            effectivePredicate = PropagatorBlockBase<TInput, TOutput, TState>.AcceptAll;
        }
        this.predicate = effectivePredicate;
        this.nextNodes = new SyncList<IRequestHandler<TOutput>>();
        ArrayUtils.ForEach<IRequestHandler<TOutput>>(nextNodes, delegate(IRequestHandler<TOutput> node)
                                   {
                                       this.nextNodes.Add(node);
                                   });
        this.InputBuffer = new ItemQueue<NodeInput<TInput>>();
        this.completionSource = new System.Threading.Tasks.TaskCompletionSource<object>();
        this.cancellationSource = new System.Threading.CancellationTokenSource();
        // State 1 is the only state from which Start and Attach may proceed.
        this.state = 1;
        this.startCount = 0;
        this.id = DataflowNodeBase.NextId();
        this.nameFactory = () => this.BuildDefaultName();
        this.nameFactory = AsyncHelper.Memoize<string>(this.nameFactory);
        this.drainSource = new System.Threading.Tasks.TaskCompletionSource<object>();
    }

    /// <summary>
    /// Adapts a context-free filter by ignoring the context; a null filter stays null so AcceptAll
    /// is used, and the optional next node becomes an array of zero or one element.
    /// </summary>
    protected PropagatorBlockBase(System.Func<TInput, bool> filter, Maybe<IRequestHandler<TOutput>> nextNodes)
        : this(filter == null ? null : new System.Func<TInput, ISessionContext, bool>((item, context) => filter(item)), OpenState.Writing, MaybeExtensions.ToEnumerable<IRequestHandler<TOutput>>(nextNodes).ToArray<IRequestHandler<TOutput>>())
    {
    }

    protected PropagatorBlockBase(System.Func<TInput, ISessionContext, bool> filter, Maybe<IRequestHandler<TOutput>> nextNodes)
        : this(filter, OpenState.Writing, MaybeExtensions.ToEnumerable<IRequestHandler<TOutput>>(nextNodes).ToArray<IRequestHandler<TOutput>>())
    {
    }

    /// <summary>
    /// Cancelled by Stop or Fail; subclasses can observe it in ProcessAsync.
    /// </summary>
    protected System.Threading.CancellationToken CancellationToken
    {
        get
        {
            return this.cancellationSource.Token;
        }
    }

    protected IItemStream<NodeInput<TInput>> InputBuffer
    {
        get
        {
            return this.inputBuffer;
        }

        private set
        {
            this.inputBuffer = value;
        }
    }

    /// <summary>
    /// Attach throws when this returns true, so the default false permits attaching.
    /// </summary>
    protected virtual bool AllowsLinking
    {
        get
        {
            return false;
        }
    }

    protected System.Threading.Tasks.Task DrainTask
    {
        get
        {
            return this.drainSource.Task;
        }
    }

    /// <summary>
    /// Linking is allowed only in state 1, before Start; the temporary move to 5 keeps a concurrent
    /// Start, which needs state 1, from running during the add.
    /// </summary>
    public void Attach(IRequestHandler<TOutput> connectNode)
    {
        if (connectNode == null) {
            throw new System.ArgumentNullException("connectNode");
        }
        if (!this.TryTransition(1, 5) || this.AllowsLinking) {
            throw new System.InvalidOperationException();
        }
        this.nextNodes.Add(connectNode);
        if (!this.TryTransition(5, 1)) {
            throw new System.InvalidOperationException();
        }
    }

    /// <summary>
    /// Reference-counted: a call while starting or running only raises the start count, so the node
    /// keeps running until as many Stop calls have been made. Otherwise the state must be 1. Next
    /// nodes are started before this node's loop, and the drain task is completed last, so the loop
    /// stays idle until the whole call is over.
    /// </summary>
    public void Start()
    {
        try {
            if (this.IsStarting() || this.IsRunning()) {
                this.IncrementStartCount();
                return;
            }
            if (!this.TryTransition(1, 7)) {
                throw new System.InvalidOperationException(CannotStartNodeMessage + this.Label);
            }
            this.IncrementStartCount();
            ArrayUtils.ForEach<IOperation>(this.Children, delegate(IOperation child)
                                           {
                                               child.Start();
                                           });

            // Execute provider logic
            this.StartProcessing();

            // Start succeeds only if the state is still 7 at this point.
            if (this.TryTransition(7, 2)) {
                return;
            }

            throw new System.InvalidOperationException(CannotStartNodeMessage + this.Label);
        } catch (System.Exception error) {
            // Fault the completion task only in case it has not been completed yet
            this.drainSource.TrySetException(error);
            // The drain task is already faulted here, so the TrySetResult in the finally has no
            // effect on it.
            throw;
        } finally {
            // Succeed the completion task only in case it has not been faulted/cancelled yet
            this.drainSource.TrySetResult(null);
        }
    }

    /// <summary>
    /// Completes Completion successfully once shutdown finishes and stops the next nodes too; does
    /// nothing while other Start calls still hold the node.
    /// </summary>
    public void Stop()
    {
        this.Shutdown(delegate(IOperation child)
                      {
                          child.Stop();
                      }, this.CompleteSuccessfully);
    }

    /// <summary>
    /// Same shutdown path as Stop, but fails the next nodes and Completion with the given error;
    /// the main loop also calls this when it fails.
    /// </summary>
    public void Fail(System.Exception error)
    {
        this.Shutdown(delegate(IOperation child)
                      {
                          child.Fail(error);
                      }, delegate
                             {
                                 this.completionSource.TrySetException(error);
                             });
    }

    /// <summary>
    /// Accepted when running, or in any state except 1 when the open state is Reading; otherwise
    /// throws. The predicate is not checked here, only in TryExecute, and the returned task is the
    /// buffer's write.
    /// </summary>
    public System.Threading.Tasks.Task Execute(TInput item, ISessionContext context)
    {
        int current = this.ReadState();
        if (current == 1) {
            throw new System.InvalidOperationException(CannotAddItemMessage);
        }
        if (current != 2 && this.openState != OpenState.Reading) {
            throw new System.InvalidOperationException(CannotAddItemMessage);
        }
        NodeInput<TInput> input = new NodeInput<TInput>(item, context);
        return this.InputBuffer.WriteItemAsync(input);
    }

    /// <summary>
    /// Returns false whenever the state is not 2, even if the predicate would accept; ForwardAsync
    /// relies on this to detect next nodes that are no longer running.
    /// </summary>
    public virtual bool TryExecute(TInput item, ISessionContext context)
    {
        if (!this.IsRunning()) {
            return false;
        }
        return this.predicate(item, context);
    }

    /// <summary>
    /// Next nodes returned as an array; Start, Stop and Fail act on these.
    /// </summary>
    public System.Collections.Generic.IEnumerable<IOperation> Children
    {
        get
        {
            return this.nextNodes.ToArray();
        }
    }

    /// <summary>
    /// An explicitly set label takes precedence; otherwise nameFactory produces the default name.
    /// </summary>
    public string Label
    {
        get
        {
            var result = this.label;
            if (result == null) {
                result = this.nameFactory();
            }
            return result;
        }

        set
        {
            // Null or empty labels are rejected, so this setter cannot return the label to the
            // default name.
            if (string.IsNullOrEmpty(value)) {
                throw new System.ArgumentException("value");
            }
            this.label = value;
        }
    }

    public System.Threading.Tasks.Task Completion
    {
        get
        {
            return this.completionSource.Task;
        }
    }

    /// <summary>
    /// Returns the main loop task by default, which is null until Start has called StartProcessing.
    /// </summary>
    public System.Threading.Tasks.Task WhenDone()
    {
        return this.GetPendingTask();
    }

    public override string ToString()
    {
        return this.Label;
    }

    protected virtual string GetDefaultName()
    {
        return this.BuildDefaultName();
    }

    protected virtual System.Threading.Tasks.Task GetPendingTask()
    {
        return this.processingTask;
    }

    /// <summary>
    /// Unwraps the task returned by TaskUtilities.Run, so processingTask completes when the loop
    /// itself ends, not when RunMainLoopAsync first yields.
    /// </summary>
    protected virtual void StartProcessing()
    {
        this.processingTask = TaskUtilities.Run<System.Threading.Tasks.Task>(this.RunMainLoopAsync).Unwrap();
    }

    /// <summary>
    /// TryBeginShutdown decides whether this call shuts down; if so the token is cancelled at once
    /// and all other work waits until the loop task completes. Errors from each child are swallowed
    /// so one failing child does not keep the others from being reached, and the finally runs the
    /// 3→4 transition and onFinished even when cleanup throws.
    /// </summary>
    private void Shutdown(System.Action<IOperation> childAction, System.Action onFinished)
    {
        if (!this.TryBeginShutdown()) {
            return;
        }
        this.CancelProcessing();

        TaskExtensions2.ContinueWithAction(this.WhenDone(), delegate(System.Threading.Tasks.Task finished)
                                   {
                                       try {
                                           // Resets the policies of items still buffered after the
                                           // loop ended, such as items written after its last
                                           // read.
                                           this.ReleasePendingItems();

                                           // Once the provider finishes, it makes no sense for its linked dataflows
                                           // to wait for data forever. Complete the input channels and  propagate the 
                                           // completion to target nodes. This allows them to cleanup as well if needed.
                                           this.InputBuffer.Dispose();
                                           ArrayUtils.ForEach<IOperation>(this.Children, delegate(IOperation child)
                                                                            {
                                                                                try {
                                                                                    childAction(child);
                                                                                } catch {
                                                                                }
                                                                            });
                                       } catch {
                                       } finally {
                                           this.TryTransition(3, 4);
                                           onFinished();
                                       }
                                   });
    }

    /// <summary>
    /// Empties the buffer and resets each item's retry policy; if Reset throws, the error goes to
    /// the policy's Handle through SafeInvoke. Errors while reading the buffer are swallowed.
    /// </summary>
    private void ReleasePendingItems()
    {
        try {
            ArrayUtils.ForEach<NodeInput<TInput>>(this.InputBuffer.ReadAllItems(), delegate(NodeInput<TInput> pending)
                                                     {
                                                         var policy = pending.Context.Policy;
                                                         try {
                                                             policy.Reset();
                                                         } catch (System.Exception error) {
                                                             AsyncHelper.SafeInvoke(delegate
                                                                          {
                                                                              policy.Handle(error);
                                                                          });
                                                         }
                                                     });
        } catch {
        }
    }

    /// <summary>
    /// Returns true when this caller should shut down. A failed node (state 6) shuts down without
    /// touching the start count. Otherwise the count is decremented: with the Reading open state a
    /// running node shuts down at once; a negative count means more Stop than Start calls, so the
    /// count goes back to 0 and the call throws; otherwise only the decrement that reaches 0 moves
    /// 2 to 3. Example: two Starts give 2, the first Stop leaves 1 and returns false, the second
    /// reaches 0.
    /// </summary>
    private bool TryBeginShutdown()
    {
        if (this.TryTransition(6, 3)) {
            return true;
        }
        var remaining = this.DecrementStartCount();
        if ((this.openState == OpenState.Reading && this.TryTransition(2, 3))) {
            return true;
        }
        if (remaining < 0) {
            // Restores 0 only if no other thread has changed the count since the decrement.
            System.Threading.Interlocked.CompareExchange(ref this.startCount, 0, remaining);
            throw new System.InvalidOperationException(CannotStopNodeMessage + this.Label);
        }
        if (remaining != 0) {
            return false;
        }
        return this.TryTransition(2, 3);
    }

    private string BuildDefaultName()
    {
        string inputName = typeof(TInput).Name;
        string outputName = typeof(TOutput).Name;
        string stateName = typeof(TState).Name;
        // Runtime name of the concrete subclass, not of this base class.
        string typeName = this.GetType().Name;
        // Example: a subclass named ParseBlock with string input, int output and object state
        // gives "ParseBlock<String, Int32, Object>", which NodeNameFmt then combines with id.
        string fullName = PropagatorBlockBase<TInput, TOutput, TState>.FormatTypeName(typeName, inputName, outputName, stateName);
        return string.Format(NodeNameFmt, fullName, this.id);
    }

    private static string FormatTypeName(string typeName, string inputName, string outputName, string stateName)
    {
        return typeName + "<" + inputName + ", " + outputName + ", " + stateName + ">";
    }

    private int IncrementStartCount()
    {
        return System.Threading.Interlocked.Increment(ref this.startCount);
    }

    private int DecrementStartCount()
    {
        return System.Threading.Interlocked.Decrement(ref this.startCount);
    }

    private void CancelProcessing()
    {
        this.cancellationSource.Cancel();
    }

    private bool IsRunning()
    {
        var current = this.ReadState();
        return current == 2;
    }

    private bool IsStarting()
    {
        var current = this.ReadState();
        return current == 7;
    }

    private int ReadState()
    {
        // Compare-exchange with equal values reads the state atomically; it writes 0 only when the
        // state is already 0, so nothing changes.
        return System.Threading.Interlocked.CompareExchange(ref this.state, 0, 0);
    }

    private bool TryTransition(int from, int to)
    {
        // Succeeds only if the state still equals from, so of two racing callers only one wins a
        // given transition.
        int previous = System.Threading.Interlocked.CompareExchange(ref this.state, to, from);
        return previous == from;
    }

    /// <summary>
    /// Processes items left after cancellation, carrying the state from item to item. An item that
    /// throws has its error recorded on its policy and leaves the previous state for the next item,
    /// and the remaining items are still processed.
    /// </summary>
    private async System.Threading.Tasks.Task ProcessRemainingAsync(System.Collections.Generic.IEnumerable<NodeInput<TInput>> items, TState argument)
    {
        TState current = argument;
        foreach (NodeInput<TInput> item in items) {
            try {
                current = await this.ProcessItemAsync(item, current).ConfigureAwait(continueOnCapturedContext: false);
            } catch (System.Exception error) {
                item.Context.Policy.Record(error);
            }
        }
    }

    /// <summary>
    /// Reports the outcome to the context whether ProcessAsync succeeds or throws. On failure the
    /// error is recorded and rethrown, so nothing is forwarded and the caller keeps its previous
    /// state.
    /// </summary>
    private async System.Threading.Tasks.Task<TState> ProcessItemAsync(NodeInput<TInput> input, TState argument)
    {
        ChannelResult<TState, TOutput> result = null;
        System.Exception error = null;
        ISessionContext header = input.Context;
        try {
            try {
                // Seek dependencies for the received data - perform main processing work.
                result = await this.ProcessAsync(input, argument).ConfigureAwait(continueOnCapturedContext: false);
            } catch (System.Exception failure) {
                error = failure;
                input.Context.Policy.Record(failure);
                throw;
            }
        } finally {
            this.ReportResult(result, header, error);
        }

        // Forward produced data to linked dataflow nodes
        System.Collections.Generic.IEnumerable<TOutput> outputs = result.Outputs;
        await this.ForwardAsync(outputs, header).ConfigureAwait(continueOnCapturedContext: false);

        // Return all dependencies related to the processed data back to the caller procedure. 
        return result.State;
    }

    /// <summary>
    /// Posts the error, or on success the outputs; nothing is posted when the context is null or
    /// inactive.
    /// </summary>
    private void ReportResult(ChannelResult<TState, TOutput> result, ISessionContext context, System.Exception error)
    {
        if (context != null) {
            if (context.IsActive) {
                if (error != null) {
                    context.Post(this, (object)error);
                } else {
                    context.Post(this, (object)result.Outputs);
                }
            }
        }
    }

    /// <summary>
    /// Offers each output to every next node in order, and every node that accepts it receives it,
    /// each send awaited before the next. A node that declines and is not completed is skipped; one
    /// that declines and has completed resets the item's policy and raises a FlowException.
    /// Example: with nodes A and B where only B accepts and A is not completed, the output goes
    /// only to B.
    /// </summary>
    private async System.Threading.Tasks.Task ForwardAsync(System.Collections.Generic.IEnumerable<TOutput> outputs, ISessionContext context)
    {
        foreach (TOutput item in outputs) {
            foreach (var next in this.nextNodes) {
                if (next.TryExecute(item, context)) {
                    // Send messages to next node chosen for them.
                    var sending = next.Execute(item, context);
                    await sending.ConfigureAwait(continueOnCapturedContext: false);
                    continue;
                }

                // Perform a sanity check in case a consumer node is completed prematurely.
                // Note that a consumer is obligated to communicate a fault to the dataflow orchestrator once it occurs.
                // All target consumers are supposed to run sometime in the future.
                if (next.Completion.IsCompleted) {
                    context.Policy.Reset();

                    // Re-inform subscribers about fatal event via exception
                    throw new FlowException(string.Format("Critical dataflow error - {0}. Next node {1} is completed.", this.Label, next.Label));
                }
            }
        }
    }

    private static bool AcceptAll(TInput item, ISessionContext context)
    {
        return true;
    }

    private void CompleteSuccessfully()
    {
        this.completionSource.TrySetResult(null);
    }

    /// <summary>
    /// Runs until the token is cancelled, reading one item at a time and carrying the returned
    /// state into the next call, starting from default(TState). Cancellation surfaces as an
    /// OperationCanceledException that is swallowed so the loop condition can end the loop;
    /// leftover buffered items are then processed. Any other exception moves the state from 2 to 6,
    /// handles and resets the last read item's policy, releases leftovers and calls Fail, whose
    /// wait on this task ends once this method returns.
    /// </summary>
    private async System.Threading.Tasks.Task RunMainLoopAsync()
    {
        TState current = default(TState);
        NodeInput<TInput> item = null;

        // Now, the dataflow node linking is completed and provider execution can be started
        await this.DrainTask.ConfigureAwait(continueOnCapturedContext: false);

        // processingTask is already assigned here, since Start completes the drain task only after
        // StartProcessing returns, and the Fail below depends on it through WhenDone. A failed
        // drain task throws before this try, so the loop task fails without calling Fail.
        try {
            // Catch all argument exceptions as well as any other one
            try {
                // Start processing of incoming messages. This processing loop will be alive throughout the dataflow lifetime.
                // It monitors the propagator input channels and the cancellation request.
                while (!this.CancellationToken.IsCancellationRequested) {
                    try {
                        // Try receive next incoming message from the input channel.
                        item = await this.InputBuffer.ReadItemAsync(this.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        // The returned state replaces current only on success; any error other
                        // than cancellation leaves the loop through the outer catch.
                        current = await this.ProcessItemAsync(item, current).ConfigureAwait(continueOnCapturedContext: false);
                    } catch (System.OperationCanceledException) {
                    }
                }

                // Items still buffered after cancellation are processed rather than dropped.
                NodeInput<TInput>[] remaining = this.InputBuffer.ReadAllItems();
                await this.ProcessRemainingAsync(remaining, current).ConfigureAwait(continueOnCapturedContext: false);
            } catch (System.Exception error) {
                // Marks the node as failed so that Fail can shut it down regardless of the start
                // count.
                this.TryTransition(2, 6);

                // Complete the currently processed work item because its initiator procedure
                // is waiting to hear back even in case of exceptional scenario
                if (item != null) {
                    // item is the most recently read input, which may already have finished if the
                    // error came from a later step.
                    IRetryPolicy policy = item.Context.Policy;
                    policy.Handle(error);
                    policy.Reset();
                }

                this.ReleasePendingItems();

                // Propagate the error outside of the dataflow block
                this.Fail(error);
            }
        } finally {
            try {
                // The last state is disposed if it implements IDisposable, on normal and failed
                // exit alike; errors from disposal are swallowed.
                var disposable = (object)current as System.IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            } catch {
            }
        }
    }
}

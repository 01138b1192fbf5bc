/*
 * Builds the stages of the TLS 1.3 data-flow pipeline, together with the handshake controller and
 * the data-flow channel. Every CreateTlsTransformNode overload returns a DataflowRequestProcessor
 * that is typed to consume and produce Tls13Result values. The overloads differ only in the
 * delegate the caller supplies: wrapped or raw input, wrapped or raw output, with or without
 * per-node state, with or without an ISessionContext, and with or without a canAcceptInput
 * predicate. Stateless overloads pass the delegate through NodeFactory.AdaptTaskFunc into a form
 * taking an object state, then call the matching stateful overload. Downstream handlers are
 * forwarded as the params array.
 */
using System;
using System.Threading.Tasks;

namespace Rebex.Net.Tls13.DataFlow;

/// <summary>
/// Holds no fields; every member builds a new object from its arguments.
/// </summary>
internal static class TlsDataFlowNodeFactory
{
    /// <summary>
    /// Stateful transform that takes and returns Tls13Result. The delegate gets the current TState
    /// and returns a ChannelResult carrying the next state and the output. Calling with no handlers
    /// gives an empty nextNodes array, not null.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// Stateless form of the overload above. AdaptTaskFunc turns the one-argument delegate into one
    /// taking an object state, so the processor is built with TState fixed to object.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<Tls13Result<TInput>, Task<Tls13Result<TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<Tls13Result<TInput>, object, Task<ChannelResult<object, Tls13Result<TOutput>>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<Tls13Result<TInput>, Tls13Result<TOutput>>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, nextNodes);
    }

    /// <summary>
    /// Like the first overload, but the delegate also receives an ISessionContext, and
    /// canAcceptInput, which sees the wrapped input and the session context, is handed to the
    /// processor.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, ISessionContext, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateful delegate without a session context, paired with a canAcceptInput predicate that
    /// does receive the session context.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateless version of the predicate overload above: the delegate is adapted to an object
    /// state, and the call goes to the overload above with canAcceptInput unchanged.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<Tls13Result<TInput>, Task<Tls13Result<TOutput>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<Tls13Result<TInput>, object, Task<ChannelResult<object, Tls13Result<TOutput>>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<Tls13Result<TInput>, Tls13Result<TOutput>>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateful, session-aware delegate over wrapped input and wrapped output, with no input
    /// predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, ISessionContext, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// Here the delegate works on raw TInput and raw TOutput. The stage signature still carries
    /// Tls13Result on both sides, so the wrapping is left to the processor.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, Task<ChannelResult<TState, TOutput>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateless raw-value delegate with a predicate. AdaptTaskFunc is called with the raw types,
    /// and the result goes to the stateful raw-value overload with canAcceptInput.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<TInput, Task<TOutput>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<TInput, object, Task<ChannelResult<object, TOutput>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<TInput, TOutput>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateful raw-value delegate with no predicate and no session context.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, Task<ChannelResult<TState, TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// Stateless raw-value delegate with no predicate; adapted to an object state and sent to the
    /// overload above.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<TInput, Task<TOutput>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<TInput, object, Task<ChannelResult<object, TOutput>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<TInput, TOutput>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, nextNodes);
    }

    /// <summary>
    /// Raw input and raw output, with state and session context, and no predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, ISessionContext, Task<ChannelResult<TState, TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// The same delegate shape as above, plus a canAcceptInput predicate over the wrapped input.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, ISessionContext, Task<ChannelResult<TState, TOutput>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Wrapped input and raw output: the delegate can see an incoming error result, yet returns a
    /// plain TOutput in its ChannelResult.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, Task<ChannelResult<TState, TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNode)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNode);
    }

    /// <summary>
    /// Stateless form of the wrapped-input, raw-output overload: AdaptTaskFunc is called with
    /// Tls13Result&lt;TInput&gt; and TOutput.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<Tls13Result<TInput>, Task<TOutput>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNode)
    {
        Func<Tls13Result<TInput>, object, Task<ChannelResult<object, TOutput>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<Tls13Result<TInput>, TOutput>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, nextNode);
    }

    /// <summary>
    /// Wrapped input and raw output with state, plus a canAcceptInput predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, Task<ChannelResult<TState, TOutput>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Stateless wrapped-input, raw-output delegate with a predicate; adapted to an object state
    /// and forwarded along with canAcceptInput.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<Tls13Result<TInput>, Task<TOutput>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<Tls13Result<TInput>, object, Task<ChannelResult<object, TOutput>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<Tls13Result<TInput>, TOutput>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Wrapped input and raw output with state and session context, and no predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, ISessionContext, Task<ChannelResult<TState, TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// The same as above, with a canAcceptInput predicate added.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<Tls13Result<TInput>, TState, ISessionContext, Task<ChannelResult<TState, TOutput>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Raw input and wrapped output with state and session context: the delegate gets a plain
    /// TInput but can return an error result.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, ISessionContext, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNode)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNode);
    }

    /// <summary>
    /// The raw-input, wrapped-output, session-aware shape above, plus a canAcceptInput predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, ISessionContext, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Raw input and wrapped output with state, and no session context or predicate.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, nextNodes);
    }

    /// <summary>
    /// Stateless raw-input delegate that returns a Tls13Result. It is adapted with
    /// Tls13Result&lt;TOutput&gt; as the adapted output type, then sent to the overload above.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput>(
            Func<TInput, Task<Tls13Result<TOutput>>> transformFunc,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        Func<TInput, object, Task<ChannelResult<object, Tls13Result<TOutput>>>> adaptedFunc =
            NodeFactory.AdaptTaskFunc<TInput, Tls13Result<TOutput>>(transformFunc);
        return CreateTlsTransformNode<TInput, TOutput, object>(adaptedFunc, nextNodes);
    }

    /// <summary>
    /// Raw input and wrapped output with state and a canAcceptInput predicate; the processor is
    /// built directly.
    /// </summary>
    public static IPipelineStage<Tls13Result<TInput>, Tls13Result<TOutput>>
        CreateTlsTransformNode<TInput, TOutput, TState>(
            Func<TInput, TState, Task<ChannelResult<TState, Tls13Result<TOutput>>>> transformFunc,
            Func<Tls13Result<TInput>, ISessionContext, bool> canAcceptInput,
            params IRequestHandler<Tls13Result<TOutput>>[] nextNodes)
    {
        return new DataflowRequestProcessor<TInput, TOutput, TState>(transformFunc, canAcceptInput, nextNodes);
    }

    /// <summary>
    /// Wraps the socket and the single downstream handler for handshake messages into a new
    /// controller; nothing else is configured here.
    /// </summary>
    public static TlsHandshakeController CreateHandshakeControllerNode(
        ITlsSocket tlsDataFlowChannel, 
        IRequestHandler<Tls13Result<HandshakeMessage>> handshakeMessageNodeCreator)
    {
        return new TlsHandshakeController(tlsDataFlowChannel, handshakeMessageNodeCreator);
    }

    /// <summary>
    /// Builds the channel straight from its configuration and creates a new instance on every call.
    /// </summary>
    public static TlsDataFlowChannel CreateTlsDataFlowChannelNode(
        ChannelConfiguration tlsDataFlowChannelData)
    {
        return new TlsDataFlowChannel(tlsDataFlowChannelData);
    }
}

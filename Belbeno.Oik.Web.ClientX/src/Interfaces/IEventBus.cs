/*
 * Declares the client's message bus, which routes messages by their type to sync or async
 * handlers. It also provides a throttling wrapper for async handlers, plus extensions that
 * subscribe the wrapper. The wrapper keeps the latest message and a pending flag. The first
 * message starts a delay, later ones only replace the kept message, and when the delay ends the
 * handler runs once with the last one.
 */
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

public delegate void EventBusHandler<in T>(T message) where T : EventBusMessage;

public delegate Task AsyncEventBusHandler<in T>(T message) where T : EventBusMessage;

/// <summary>Messages between the client's parts, by the message's type.</summary>
public interface IEventBus
{
    void Publish<T>(T message) where T : EventBusMessage;
    Task PublishAndWait<T>(T message) where T : EventBusMessage;
    void Subscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void Subscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
    void Unsubscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void Unsubscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
}

/// <summary>
/// An async handler that collapses a burst of messages into one call: the first message starts the
/// interval, and the handler runs once at its end with the last message.
/// </summary>
public sealed class AsyncThrottledBusEventHandler<T> : IDisposable where T : EventBusMessage
{
    private readonly AsyncEventBusHandler<T> _handler;
    private readonly TimeSpan _interval;
    private readonly CancellationTokenSource _cts = new();
    private T? _last;
    private bool _isPending;

    public AsyncThrottledBusEventHandler(AsyncEventBusHandler<T> handler, TimeSpan interval)
    {
        _handler = handler;
        _interval = interval;
    }

    /// <summary>
    /// Example with a 500 ms interval: A at 0, B at 100 and C at 300 give one handler call with C
    /// at about 500; D at 600 starts a new interval.
    /// </summary>
    public Task Handle(T message)
    {
        _last = message;
        if (_isPending)
        {
            // Later messages in a burst return at once, so their caller is not held until the
            // handler runs; only the first message's task covers the delay and the call.
            return Task.CompletedTask;
        }
        _isPending = true;
        return Run();
    }

    private async Task Run()
    {
        try
        {
            await Task.Delay(_interval, _cts.Token);
        }
        catch (OperationCanceledException)
        {
            // After Dispose cancels the delay, a pending run ends quietly and the handler is not
            // called.
            return;
        }
        // Cleared before the handler is awaited, so a message arriving while the handler runs
        // starts a new interval instead of being dropped.
        _isPending = false;
        await _handler(_last!);
    }

    public void Dispose()
    {
        // Cancelling first ends any pending delay before the token source is disposed.
        _cts.Cancel();
        _cts.Dispose();
    }
}

public static class EventBusExtensions
{
    public static void Subscribe<T>(this IEventBus eventBus, AsyncThrottledBusEventHandler<T> handler) where T : EventBusMessage =>
        eventBus.Subscribe<T>(handler.Handle);

    /// <summary>
    /// handler.Handle makes a new delegate, but it equals the one Subscribe added (same instance
    /// and method), so the same wrapper must be passed to unsubscribe.
    /// </summary>
    public static void Unsubscribe<T>(this IEventBus eventBus, AsyncThrottledBusEventHandler<T> handler) where T : EventBusMessage =>
        eventBus.Unsubscribe<T>(handler.Handle);
}

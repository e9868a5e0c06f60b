using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Services;

public class EventBus : IEventBus
{
    /// <summary>
    /// List of all registered components which want to receive event notifications.
    /// </summary>
    private readonly List<KeyValuePair<Type, EventBusHandlerContainer>> _registeredComponents = new();

    /// <summary>
    /// Captured once when the bus is created; the Ui handlers run under this context, not under the
    /// publisher's.
    /// </summary>
    private readonly ExecutionContext? Context = ExecutionContext.Capture();

    /// <summary>
    /// Publish a message to all subscribed components. Handlers are invoked sequentially on called thread or on Ui thread, when specified so explicitly.
    /// </summary>
    public void Publish<T>(T message) where T : EventBusMessage
    {
        // The lookup is rebuilt on each publish, and a message type with no subscribers gives an
        // empty sequence, so publishing then does nothing. Only exact type matches receive a
        // message, not subscribers to a base type.
        foreach (EventBusHandlerContainer consumer in _registeredComponents
                     .ToLookup(item => item.Key)[typeof(T)]
                     .Select(c => c.Value))

            switch (consumer.Handler)
            {
                case EventBusHandler<T> syncHandler when consumer.Context == HandlerContext.Current:
                    syncHandler(message);
                    break;

                case AsyncEventBusHandler<T> asyncHandler when consumer.Context == HandlerContext.Current:
                    // The returned task is discarded, so exceptions from async handlers are not
                    // seen by the publisher and handlers may overlap.
                    _ = asyncHandler(message);
                    break;

                case EventBusHandler<T> uiHandler when consumer.Context == HandlerContext.Ui:
                    InvokeSyncHandlerOnUiContext(uiHandler, message);
                    break;

                case AsyncEventBusHandler<T> asyncUiHandler when consumer.Context == HandlerContext.Ui:
                    _ = InvokeAsyncHandlerOnUiContext(asyncUiHandler, message);
                    break;
            }
    }

    /// <summary>
    /// Publish a message to all subscribed components. Handlers are invoked sequentially
    /// on called thread or on Ui thread, when specified so explicitly.
    /// </summary>
    /// <returns>Awaitable task.</returns>
    public async Task PublishAndWait<T>(T message) where T : EventBusMessage
    {
        // Each handler is awaited before the next starts, so dialogs modelled as messages can
        // write their result back before the caller reads it.
        foreach (EventBusHandlerContainer consumer in _registeredComponents
                     .ToLookup(item => item.Key)[typeof(T)]
                     .Select(c => c.Value))
            switch (consumer.Handler)
            {
                case EventBusHandler<T> syncHandler when consumer.Context == HandlerContext.Current:
                    // The sync handler runs on a thread-pool thread, so in this method a Current
                    // handler does not run on the publisher's thread.
                    await Task.Run(() => syncHandler(message));
                    break;

                case AsyncEventBusHandler<T> asyncHandler when consumer.Context == HandlerContext.Current:
                    await asyncHandler(message);
                    break;

                case EventBusHandler<T> syncHandler when consumer.Context == HandlerContext.Ui:
                    await Task.Run(() => InvokeSyncHandlerOnUiContext(syncHandler, message));
                    break;

                case AsyncEventBusHandler<T> asyncHandler when consumer.Context == HandlerContext.Ui:
                    // This completes when the handler's own task completes, as the helper returns it.
                    await InvokeAsyncHandlerOnUiContext(asyncHandler, message);
                    break;
            }
    }

    /// <summary>
    /// Subscribe component for published messages of specified type on Current context.
    /// </summary>
    /// <typeparam name="T">The type of message to which the component shall be subscribed.</typeparam>
    /// <param name="handler">A sync handler delegate to handle published messages.</param>
    public void Subscribe<T>(EventBusHandler<T> handler)
        where T : EventBusMessage
    {
        SubscribeTo<T>(handler, HandlerContext.Current);
    }

    /// <summary>
    /// Subscribe component for published messages of specified type on Ui context.
    /// </summary>
    /// <typeparam name="T">The type of message to which the component shall be subscribed.</typeparam>
    /// <param name="handler">A sync handler delegate to handle published messages.</param>
    public void SubscribeOnUiContext<T>(EventBusHandler<T> handler)
        where T : EventBusMessage
    {
        SubscribeTo<T>(handler, HandlerContext.Ui);
    }

    public void Subscribe<T>(AsyncEventBusHandler<T> handler)
        where T : EventBusMessage
    {
        SubscribeTo<T>(handler, HandlerContext.Current);
    }

    public void SubscribeOnUiContext<T>(AsyncEventBusHandler<T> handler)
        where T : EventBusMessage
    {
        SubscribeTo<T>(handler, HandlerContext.Ui);
    }

    /// <summary>
    /// Unsubscribe from published messages of specified type on Current context.
    /// </summary>
    /// <typeparam name="T">The type of registered message to later unsubscribe.</typeparam>
    public void Unsubscribe<T>(EventBusHandler<T> handler)
        where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler, HandlerContext.Current);
    }

    /// <summary>
    /// Unsubscribe from published messages of specified type on UI context.
    /// </summary>
    /// <typeparam name="T">The type of registered message to later unsubscribe.</typeparam>
    public void UnsubscribeUiContext<T>(EventBusHandler<T> handler)
        where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler, HandlerContext.Ui);
    }

    public void Unsubscribe<T>(AsyncEventBusHandler<T> handler)
        where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler, HandlerContext.Current);
    }

    public void UnsubscribeUiContext<T>(AsyncEventBusHandler<T> handler)
        where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler, HandlerContext.Ui);
    }

    private void InvokeSyncHandlerOnUiContext<T>(EventBusHandler<T> handler, T message)
        where T : EventBusMessage
    {
        // The caller's context is saved first so that the finally block can put it back even if
        // the handler throws.
        ExecutionContext? current = ExecutionContext.Capture();
        try
        {
            ExecutionContext.Restore(Context!);
            handler(message);
        }
        finally
        {
            ExecutionContext.Restore(current!);
        }
    }

    private Task InvokeAsyncHandlerOnUiContext<T>(AsyncEventBusHandler<T> handler, T message)
        where T : EventBusMessage
    {
        ExecutionContext? current = ExecutionContext.Capture();
        Task task;
        try
        {
            ExecutionContext.Restore(Context!);
            // Only the handler's synchronous part runs under the captured context; its task is
            // returned so that callers can await it and observe its exceptions.
            task = handler(message);
        }
        finally
        {
            ExecutionContext.Restore(current!);
        }

        return task;
    }

    /// <summary>
    /// Removing first keeps at most one entry per handler, type and context, so subscribing twice
    /// does not deliver a message twice.
    /// </summary>
    private void SubscribeTo<T>(object handler, HandlerContext context)
        where T : EventBusMessage
    {
        //Unsubscribe if the component was already registered for the same context.
        UnSubscribeFrom<T>(handler, context);
        EventBusHandlerContainer subscriber = new(handler, context);
        _registeredComponents.Add(new KeyValuePair<Type, EventBusHandlerContainer>(typeof(T), subscriber));
    }

    private void UnSubscribeFrom<T>(object handler, HandlerContext context)
        where T : EventBusMessage
    {
        EventBusHandlerContainer subscriber = new(handler, context);
        // Removal relies on container equality by handler and context; if the container compares
        // by reference, no entry is ever found.
        _registeredComponents.Remove(new KeyValuePair<Type, EventBusHandlerContainer>(typeof(T), subscriber));
    }
}

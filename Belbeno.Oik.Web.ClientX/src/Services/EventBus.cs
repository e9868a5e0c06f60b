using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

/// <summary>
/// This is a simple event bus implementation that simply holds a list of all the handlers for each event type.
/// when a new event comes in, it loops though the list and invokes the delegate.
/// 
/// Note that it is not defensive, so if an exception is thrown in the receiving method it will explode.
/// </summary>
public class EventBus : IEventBus
{

    private readonly List<KeyValuePair<Type, object>> _registeredComponents = new();

    public void Publish<T>(T message) where T : EventBusMessage
    {
        // ToLookup copies the list, so a handler may subscribe or unsubscribe during publishing
        // without breaking this loop. Matching is on the exact compile-time T, so handlers
        // registered for a base message type are not reached.
        var typedHandlers = _registeredComponents.ToLookup(item => item.Key)[typeof(T)]
            .Select(a => a.Value);

        // Handlers run in subscription order. A synchronous handler that throws stops the ones
        // after it.
        foreach (var typedHandler in typedHandlers)
        {
            if (typedHandler is EventBusHandler<T> syncHandler)
            {
                //just invoke this handler because it is synchronous
                syncHandler.Invoke(message);
            }
            else if (typedHandler is AsyncEventBusHandler<T> asyncHandler)
            {
                //create a task, but don't await it.
                asyncHandler.Invoke(message);
            }
        }
    }

    /// <summary>
    /// Each handler finishes before the next one starts, so handlers never overlap and the first
    /// exception ends the run.
    /// </summary>
    public async Task PublishAndWait<T>(T message) where T : EventBusMessage
    {
        var typedHandlers = _registeredComponents.ToLookup(item => item.Key)[typeof(T)]
            .Select(a => a.Value);

        foreach (var typedHandler in typedHandlers)
        {
            if (typedHandler is EventBusHandler<T> syncHandler)
            {
                //just invoke this handler because it is synchronous via the task bus
                await Task.Run(()=>syncHandler.Invoke(message));
            }
            else if (typedHandler is AsyncEventBusHandler<T> asyncHandler)
            {
                //await the async method within the event handler
                await asyncHandler.Invoke(message);
            }
        }
    }

    public void Subscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage
    {
        SubscribeTo<T>(handler);
    }

    public void Subscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage
    {
        SubscribeTo<T>(handler);
    }

    public void Unsubscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler);
    }

    public void Unsubscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage
    {
        UnSubscribeFrom<T>(handler);
    }

    /// <summary>
    /// Because of the removal first, a handler is held at most once per type, and subscribing it
    /// again moves it to the end of the order.
    /// </summary>
    private void SubscribeTo<T>(Object handler) where T : EventBusMessage
    {
        // Remove it first in case it is already there.
        UnSubscribeFrom<T>(handler);
        _registeredComponents.Add(new KeyValuePair<Type, object>(typeof(T), handler));
    }

    private void UnSubscribeFrom<T>(Object handler) where T : EventBusMessage
    {
        // Delegates compare equal by target and method, so an equivalent new delegate removes the
        // stored one. A handler that is not registered is a no-op.
        _registeredComponents.Remove(new KeyValuePair<Type, object>(typeof(T), handler));
    }

}

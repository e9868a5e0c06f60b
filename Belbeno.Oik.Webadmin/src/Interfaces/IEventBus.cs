/*
 * Declares a publish/subscribe bus keyed by EventBusMessage type, with synchronous and async
 * handlers. Subscribe and unsubscribe come in plain and UI-context pairs for both handler kinds.
 */
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// The in modifier lets a handler for a base message type be passed where a handler for a derived
/// type is expected.
/// </summary>
public delegate void EventBusHandler<in T>(T message) where T : EventBusMessage;

public delegate Task AsyncEventBusHandler<in T>(T message) where T : EventBusMessage;

/// <summary>
/// Messages between the services and the components of one circuit.
/// </summary>
public interface IEventBus
{
    void Publish<T>(T message) where T : EventBusMessage;
    /// <summary>
    /// Unlike Publish, this returns a Task that the caller can await.
    /// </summary>
    Task PublishAndWait<T>(T message) where T : EventBusMessage;
    void Subscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void SubscribeOnUiContext<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void Subscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
    void SubscribeOnUiContext<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
    void Unsubscribe<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void UnsubscribeUiContext<T>(EventBusHandler<T> handler) where T : EventBusMessage;
    void Unsubscribe<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
    void UnsubscribeUiContext<T>(AsyncEventBusHandler<T> handler) where T : EventBusMessage;
}

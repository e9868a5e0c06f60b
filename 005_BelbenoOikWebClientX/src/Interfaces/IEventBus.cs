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

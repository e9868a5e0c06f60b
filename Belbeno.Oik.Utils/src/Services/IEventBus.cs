/*
 * Declares the event-bus contract. Integer ids resolve to events that take untyped or typed
 * two-argument handlers and can be raised on the current thread or through UI-thread variants, one
 * of them returning a Task.
 */
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Utils.Services;

public interface IEventBus
{
    IEventBusEvent GetEvent(int eventId);
}

public interface IEventBusEvent
{
    void AddHandler(Action<object, object> handler);
    void AddHandler<T1, T2>(Action<T1, T2> handler);

    void RemoveHandler(Action<object, object> handler);
    void RemoveHandler<T1, T2>(Action<T1, T2> handler);
    void RemoveHandlerImpl(Delegate handler);

    void RaiseOnCurrentThread(object p1, object p2);
    void RaiseOnUIThread(object p1, object p2);
    void RaiseOnUIThreadBegin(object p1, object p2);
    Task RaiseOnUIThreadAsync(object p1, object p2);
}

/*
 * Maps integer ids to shared event objects. The first request for an id creates its event, and
 * every later request returns that same instance. Each event accepts untyped two-argument handlers
 * directly. Typed handlers are wrapped into untyped ones, and the wrappers are remembered per
 * original delegate so that removing the typed delegate finds the right wrapper. Raising packs the
 * two arguments into an array for the base collection.
 */
using System.Collections.Generic;
using System.Windows;

namespace Belbeno.Oik.Utils.Services;

public class EventBus : IEventBus
{
    /// <summary>
    /// Locked on itself in GetEvent; entries are never removed, so an event lives as long as the
    /// bus.
    /// </summary>
    readonly Dictionary<int, IEventBusEvent> _events = new Dictionary<int, IEventBusEvent>();

    public IEventBusEvent GetEvent(int eventId)
    {
        lock(_events)
        {
            if(_events.TryGetValue(eventId, out var evt))
            {
                return evt;
            }

            evt = new Event();
            _events.Add(eventId, evt);
            return evt;
        }
    }


    class Event : EventHandlerCollection, IEventBusEvent
    {
        /// <summary>
        /// A list per delegate, because each addition of the same delegate makes a new wrapper.
        /// </summary>
        readonly Dictionary<System.Delegate, List<System.Action<object, object>>> _typedHandlers = new Dictionary<System.Delegate, List<System.Action<object, object>>>();

        public void AddHandler(System.Action<object, object> handler) => AddHandlerImpl(handler);
        public void AddHandler<T1, T2>(System.Action<T1, T2> handler)
        {
            // The casts run when the event is raised, so arguments that do not fit T1 and T2 throw
            // at that point.
            var wrapper = new System.Action<object, object>((p1, p2) => handler((T1)p1, (T2)p2));
            lock(_typedHandlers)
            {
                if(!_typedHandlers.TryGetValue(handler, out var list))
                {
                    list = new List<System.Action<object, object>>();
                    _typedHandlers.Add(handler, list);
                }
                list.Add(wrapper);
            }
            AddHandlerImpl(wrapper);
        }

        public void RemoveHandler(System.Action<object, object> handler) => RemoveHandlerImpl(handler);
        /// <summary>
        /// Typed handlers must be removed through this overload, because the base collection holds
        /// only the wrappers. The lookup uses delegate equality, so a new delegate over the same
        /// method and target also matches.
        /// </summary>
        public void RemoveHandler<T1, T2>(System.Action<T1, T2> handler)
        {
            System.Action<object, object> wrapper;
            lock(_typedHandlers)
            {
                if(!_typedHandlers.TryGetValue(handler, out var list))
                {
                    return;
                }
                // Removes the most recently added wrapper for that delegate; an unknown delegate
                // is a no-op.
                wrapper = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                if(list.Count == 0)
                {
                    _typedHandlers.Remove(handler);
                }
            }
            RemoveHandlerImpl(wrapper);
        }


        public void RaiseOnCurrentThread(object p1, object p2) => RaiseOnCurrentThread(new[] { p1, p2 });
        public void RaiseOnUIThread(object p1, object p2) => RaiseOnUIThread(new[] { p1, p2 });
        public System.Threading.Tasks.Task RaiseOnUIThreadAsync(object p1, object p2) => RaiseOnUIThreadAsync(new[] { p1, p2 });
        public void RaiseOnUIThreadBegin(object p1, object p2) => RaiseOnUIThreadBegin(new[] { p1, p2 });
    }
}

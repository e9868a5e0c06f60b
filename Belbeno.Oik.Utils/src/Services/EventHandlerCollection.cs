using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Belbeno.Oik.Utils.Services;

/// <summary>
/// A list of handlers that a publisher raises on the current thread, the UI thread or a pool
/// thread. Handlers run in the order they were added; a handler added twice runs twice.
/// </summary>
public abstract class EventHandlerCollectionBase : IEnumerable<Delegate>
{
    private readonly List<Delegate> _handlers = new List<Delegate>();

    public void AddHandlerImpl(Delegate handler)
    {
        if (handler == null)
        {
            return;
        }

        lock (_handlers)
        {
            _handlers.Add(handler);
        }
    }

    /// <summary>
    /// Removes the last added handler equal to the given one (same method and target).
    /// </summary>
    public void RemoveHandlerImpl(Delegate handler)
    {
        if (handler == null)
        {
            return;
        }

        lock (_handlers)
        {
            var index = _handlers.LastIndexOf(handler);
            if (index >= 0)
            {
                _handlers.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Calls every handler with the arguments. The list is copied first, so a handler may add or
    /// remove handlers while it runs.
    /// </summary>
    protected void RaiseOnCurrentThread(object[] args)
    {
        Delegate[] handlers;
        lock (_handlers)
        {
            handlers = _handlers.ToArray();
        }

        foreach (var handler in handlers)
        {
            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    protected void RaiseOnUIThread(object[] args)
    {
        UiUtil.ExecuteOnUIThread(() => RaiseOnCurrentThread(args));
    }

    protected void RaiseOnUIThreadBegin(object[] args)
    {
        UiUtil.BeginOnUIThread(() => RaiseOnCurrentThread(args));
    }

    protected Task RaiseOnUIThreadAsync(object[] args)
    {
        return UiUtil.OnUIThreadAsync(new Action<object[]>(RaiseOnCurrentThread), new object[] { args });
    }

    protected void RaiseOnBackgroundThread(object[] args)
    {
        Task.Run(() => RaiseOnCurrentThread(args));
    }

    public IEnumerator<Delegate> GetEnumerator()
    {
        lock (_handlers)
        {
            return ((IEnumerable<Delegate>)_handlers.ToArray()).GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class EventHandlerCollection : EventHandlerCollectionBase
{
    public void AddHandler(Action handler) => AddHandlerImpl(handler);
    public void RemoveHandler(Action handler) => RemoveHandlerImpl(handler);

    public void RaiseOnCurrentThread() => RaiseOnCurrentThread(Array.Empty<object>());
    public void RaiseOnUIThread() => RaiseOnUIThread(Array.Empty<object>());
    public void RaiseOnBackgroundThread() => RaiseOnBackgroundThread(Array.Empty<object>());
}

public class EventHandlerCollection<T> : EventHandlerCollectionBase
{
    public void AddHandler(Action<T> handler) => AddHandlerImpl(handler);
    public void RemoveHandler(Action<T> handler) => RemoveHandlerImpl(handler);

    public void RaiseOnCurrentThread(T p) => RaiseOnCurrentThread(new object[] { p });
    public void RaiseOnUIThread(T p) => RaiseOnUIThread(new object[] { p });
    public void RaiseOnUIThreadBegin(T p) => RaiseOnUIThreadBegin(new object[] { p });
    public void RaiseOnBackgroundThread(T p) => RaiseOnBackgroundThread(new object[] { p });
}

public class EventHandlerCollection<T1, T2> : EventHandlerCollectionBase
{
    public void AddHandler(Action<T1, T2> handler) => AddHandlerImpl(handler);
    public void RemoveHandler(Action<T1, T2> handler) => RemoveHandlerImpl(handler);

    /// <summary>
    /// Raises on the current thread; the second argument is often a dummy and may be left out.
    /// </summary>
    public void Raise(T1 p1, T2 p2 = default) => RaiseOnCurrentThread(p1, p2);
    public void RaiseOnCurrentThread(T1 p1, T2 p2 = default) => RaiseOnCurrentThread(new object[] { p1, p2 });
}

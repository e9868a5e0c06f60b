/*
 * Thin wrappers over WPF weak-event managers. They subscribe a handler so that the source keeps
 * only a weak reference to the handler's target, which lets subscribers be collected without
 * unsubscribing first. One overload adapts a parameterless Action, and two use
 * PropertyChangedEventManager for a single property or for all properties.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Belbeno.Oik.Utils.Services;

public static class WeakEvents
{
    public static void AddHandler<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> handler)
        where TEventArgs : EventArgs
    {
        // The event is found by name on TSource; WeakEventManager throws ArgumentException if no
        // such event exists.
        WeakEventManager<TSource, TEventArgs>.AddHandler(source, eventName, handler);
    }

    public static void AddHandler<TSource>(TSource source, string eventName, EventHandler<EventArgs> handler)
    {
        WeakEventManager<TSource, EventArgs>.AddHandler(source, eventName, handler);
    }

    public static void AddHandler<TSource>(TSource source, string eventName, Action handler)
    {
        // The lambda ignores both sender and args.
        WeakEventManager<TSource, EventArgs>.AddHandler(source, eventName, (s, ea) => handler());
    }

    public static void AddHandler<TSource>(TSource source, string propertyName, EventHandler<PropertyChangedEventArgs> handler) where TSource : INotifyPropertyChanged

    {
        PropertyChangedEventManager.AddHandler(source, handler, propertyName);
    }

    public static void AddHandler<TSource>(TSource source, EventHandler<PropertyChangedEventArgs> handler) where TSource : INotifyPropertyChanged
    {
        // An empty property name subscribes to change notifications for every property of the
        // source.
        PropertyChangedEventManager.AddHandler(source, handler, string.Empty);
    }
}

// Stand-in for Belbeno.Oik.Common's control behaviours (Belbeno.Oik.Common.ControlBehaviors):
// <b:ExtendedEvents.HandledRoutedEvents> lists routed events of an element, each with a command
// that runs with the event's arguments, also for events already handled when HandledEventsToo.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace Belbeno.Oik.Common.ControlBehaviors
{
    public class HandledRoutedEvent : Freezable
    {
        public static readonly DependencyProperty RoutedEventProperty = DependencyProperty.Register(
            nameof(RoutedEvent), typeof(RoutedEvent), typeof(HandledRoutedEvent));

        public static readonly DependencyProperty HandlerProperty = DependencyProperty.Register(
            nameof(Handler), typeof(ICommand), typeof(HandledRoutedEvent));

        public static readonly DependencyProperty HandledEventsTooProperty = DependencyProperty.Register(
            nameof(HandledEventsToo), typeof(bool), typeof(HandledRoutedEvent));

        private UIElement _owner;
        private Delegate _handler;

        public RoutedEvent RoutedEvent
        {
            get => (RoutedEvent)GetValue(RoutedEventProperty);
            set => SetValue(RoutedEventProperty, value);
        }

        public ICommand Handler
        {
            get => (ICommand)GetValue(HandlerProperty);
            set => SetValue(HandlerProperty, value);
        }

        public bool HandledEventsToo
        {
            get => (bool)GetValue(HandledEventsTooProperty);
            set => SetValue(HandledEventsTooProperty, value);
        }

        internal void Attach(UIElement owner)
        {
            if (RoutedEvent == null || _owner != null) return;
            _owner = owner;
            // A method over RoutedEventArgs fits every routed handler type.
            var method = typeof(HandledRoutedEvent).GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(RoutedEvent.HandlerType, this, method);
            owner.AddHandler(RoutedEvent, _handler, HandledEventsToo);
        }

        internal void Detach()
        {
            if (_owner == null) return;
            _owner.RemoveHandler(RoutedEvent, _handler);
            _owner = null;
            _handler = null;
        }

        private void OnEvent(object sender, RoutedEventArgs e)
        {
            var command = Handler;
            if (command != null && command.CanExecute(e))
            {
                command.Execute(e);
            }
        }

        protected override Freezable CreateInstanceCore() => new HandledRoutedEvent();
    }

    public class HandledRoutedEventCollection : FreezableCollection<HandledRoutedEvent>
    {
        internal UIElement Owner { get; set; }

        public HandledRoutedEventCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnChanged;
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Owner == null) return;
            if (e.OldItems != null) foreach (HandledRoutedEvent item in e.OldItems) item.Detach();
            if (e.NewItems != null) foreach (HandledRoutedEvent item in e.NewItems) item.Attach(Owner);
        }

        protected override Freezable CreateInstanceCore() => new HandledRoutedEventCollection();
    }

    public static class ExtendedEvents
    {
        public static readonly DependencyProperty HandledRoutedEventsProperty = DependencyProperty.RegisterAttached(
            "HandledRoutedEventsShadow", typeof(HandledRoutedEventCollection), typeof(ExtendedEvents), new PropertyMetadata(null));

        public static HandledRoutedEventCollection GetHandledRoutedEvents(UIElement element)
        {
            var events = (HandledRoutedEventCollection)element.GetValue(HandledRoutedEventsProperty);
            if (events == null)
            {
                events = new HandledRoutedEventCollection { Owner = element };
                element.SetValue(HandledRoutedEventsProperty, events);
            }
            return events;
        }
    }
}

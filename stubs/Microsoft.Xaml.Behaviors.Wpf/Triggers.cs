// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Microsoft.Xaml.Behaviors namespace): TriggerBase,
// TriggerAction, their collections, EventTrigger and Interaction.GetTriggers. Only what
// Caliburn's Message.Attach and the app's key triggers use.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An action run by a trigger.</summary>
    public abstract class TriggerAction : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaching again simply replaces the associated object, whereas the library's
        /// TriggerAction throws InvalidOperationException when it is already attached to a
        /// different object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        /// <summary>
        /// The action always runs here; the library's TriggerAction has an IsEnabled property and
        /// skips the action while it is false.
        /// </summary>
        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public class TriggerActionCollection : ObservableCollection<TriggerAction>
    {
        internal DependencyObject Owner { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            Owner = owner;
            foreach (var action in this) action.Attach(owner);
        }

        internal void Detach()
        {
            foreach (var action in this) action.Detach();
            Owner = null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (Owner != null)
            {
                if (e.OldItems != null) foreach (TriggerAction a in e.OldItems) a.Detach();
                if (e.NewItems != null) foreach (TriggerAction a in e.NewItems) a.Attach(Owner);
            }
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>Runs its actions when something happens on the element it is attached to.</summary>
    public abstract class TriggerBase : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        public TriggerActionCollection Actions { get; } = new TriggerActionCollection();

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            Actions.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        protected void InvokeActions(object parameter)
        {
            // The library's InvokeActions first raises PreviewInvoke and stops if a handler
            // cancels it; this stub has no such event and runs every action in order.
            foreach (var action in Actions) action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public class TriggerCollection : ObservableCollection<TriggerBase>
    {
        internal DependencyObject Owner { get; set; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (Owner != null)
            {
                if (e.OldItems != null) foreach (TriggerBase t in e.OldItems) t.Detach();
                if (e.NewItems != null) foreach (TriggerBase t in e.NewItems) t.Attach(Owner);
            }
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>Fires on a named event of the element: a routed event when there is one, else a CLR event.</summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        private Delegate _handler;
        private RoutedEvent _routedEvent;

        public EventTrigger() { }

        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached()
        {
            var source = base.AssociatedObject;
            if (source is UIElement uiElement && FindRoutedEvent(source.GetType(), EventName) is RoutedEvent routed)
            {
                _routedEvent = routed;
                uiElement.AddHandler(routed, (RoutedEventHandler)OnEvent);
                return;
            }

            var eventInfo = source.GetType().GetEvent(EventName, BindingFlags.Instance | BindingFlags.Public);
            if (eventInfo == null)
            {
                throw new ArgumentException($"Event '{EventName}' not found on {source.GetType().Name}.");
            }

            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters();
            var onEvent = GetType().GetMethod(nameof(OnClrEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = parameters.Length == 2
                ? Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent)
                : null;
            if (_handler != null) eventInfo.AddEventHandler(source, _handler);
        }

        protected override void OnDetaching()
        {
            var source = base.AssociatedObject;
            if (_routedEvent != null && source is UIElement uiElement)
            {
                uiElement.RemoveHandler(_routedEvent, (RoutedEventHandler)OnEvent);
            }
            else if (_handler != null)
            {
                source.GetType().GetEvent(EventName)?.RemoveEventHandler(source, _handler);
            }
            _handler = null;
            _routedEvent = null;
        }

        private void OnEvent(object sender, RoutedEventArgs e) => InvokeActions(e);

        private void OnClrEvent(object sender, object e) => InvokeActions(e);

        private static RoutedEvent FindRoutedEvent(Type type, string name)
        {
            foreach (var routed in EventManager.GetRoutedEvents())
            {
                if (routed.Name == name && routed.OwnerType.IsAssignableFrom(type)) return routed;
            }
            return null;
        }
    }

    /// <summary>Holds the triggers attached to an element.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection { Owner = obj };
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}

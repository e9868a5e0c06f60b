// Stand-in for Telerik UI for WPF: RadContextMenu (a WPF ContextMenu set on an element through the
// attached RadContextMenu.ContextMenu, opened by right click or by the event named in EventName),
// RadMenuItem, and RadRadialMenu (shown here as a plain menu of its items).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadMenuItem : MenuItem
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem || item is Separator;

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(RadMenuItem.ClickEvent, this));
        }

        public static new readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("RadMenuItemClick", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));
    }

    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register(nameof(EventName), typeof(string), typeof(RadContextMenu), new PropertyMetadata("MouseRightButtonUp"));

        public static readonly RoutedEvent OpeningEvent =
            EventManager.RegisterRoutedEvent("Opening", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        DependencyObject _clickedElement;
        UIElement _target;

        public RadContextMenu()
        {
            AddHandler(RadMenuItem.ClickEvent, new RadRoutedEventHandler((_, e) => RaiseEvent(new RadRoutedEventArgs(ItemClickEvent, e.OriginalSource))));
        }

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        /// <summary>The name of the target's event that opens the menu (right button up by default).</summary>
        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        /// <summary>Mouse position relative to the target when the menu opened.</summary>
        public Point MousePosition { get; private set; }

        public UIElement UIElement => _target;

        public event RadRoutedEventHandler Opening
        {
            add => AddHandler(OpeningEvent, value);
            remove => RemoveHandler(OpeningEvent, value);
        }

        public event RadRoutedEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        /// <summary>The nearest T at or above the element the menu was opened on.</summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            for (var d = _clickedElement; d != null; d = d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is T t) return t;
            return null;
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem || item is Separator;

        static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            if (e.OldValue is RadContextMenu old) old.Detach(element);
            if (e.NewValue is RadContextMenu menu) menu.Attach(element);
        }

        void Attach(UIElement element)
        {
            _target = element;
            PlacementTarget = element;
            // The menu is not in the target's tree, so its bindings take the target's data context.
            if (ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue && element is FrameworkElement fe)
                SetBinding(DataContextProperty, new System.Windows.Data.Binding(nameof(DataContext)) { Source = fe });
            var routed = EventManager.GetRoutedEvents().FirstOrDefault(r => r.Name == (EventName ?? "MouseRightButtonUp") && r.OwnerType.IsInstanceOfType(element))
                         ?? UIElement.MouseRightButtonUpEvent;
            element.AddHandler(routed, new RoutedEventHandler(OnTargetEvent), true);
        }

        void Detach(UIElement element)
        {
            if (ReferenceEquals(_target, element)) _target = null;
        }

        void OnTargetEvent(object sender, RoutedEventArgs e)
        {
            if (_target == null || IsOpen) return;
            MousePosition = Mouse.GetPosition(_target);
            _clickedElement = e.OriginalSource as DependencyObject ?? _target.InputHitTest(MousePosition) as DependencyObject;
            var opening = new RadRoutedEventArgs(OpeningEvent, this);
            RaiseEvent(opening);
            if (opening.Handled) return;
            PlacementTarget = _target;
            Placement = PlacementMode.MousePoint;
            IsOpen = true;
            e.Handled = true;
        }
    }

    public class RadRadialMenuItem : RadMenuItem { }

    public class RadRadialMenu : ContextMenu
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadRadialMenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem;
    }
}

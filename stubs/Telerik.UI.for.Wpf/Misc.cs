// Stand-in for Telerik UI for WPF: drag and drop (Telerik.Windows.DragDrop), touch gestures
// (Telerik.Windows.Input.Touch), animations (Telerik.Windows.Controls.Animation), desktop alerts
// and the persistence interfaces (Telerik.Windows.Persistence.Services).
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Telerik.Windows.DragDrop
{
    /// <summary>The drag and drop event data (WPF's own, wrapped).</summary>
    public class DragEventArgs : RoutedEventArgs
    {
        readonly System.Windows.DragEventArgs _inner;

        public DragEventArgs(System.Windows.DragEventArgs inner) : base(inner.RoutedEvent, inner.Source) => _inner = inner;

        public IDataObject Data => _inner.Data;
        public DragDropEffects AllowedEffects => _inner.AllowedEffects;
        public DragDropKeyStates KeyStates => _inner.KeyStates;

        public DragDropEffects Effects
        {
            get => _inner.Effects;
            set => _inner.Effects = value;
        }

        public Point GetPosition(IInputElement relativeTo) => _inner.GetPosition(relativeTo);
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public static class DragDropManager
    {
        public static void AddDropHandler(DependencyObject element, DragEventHandler handler) => AddHandler(element, UIElement.DropEvent, handler, false);
        public static void AddDropHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo) => AddHandler(element, UIElement.DropEvent, handler, handledEventsToo);

        static void AddHandler(DependencyObject element, RoutedEvent routedEvent, DragEventHandler handler, bool handledEventsToo)
        {
            if (element is UIElement ui)
                ui.AddHandler(routedEvent, new System.Windows.DragEventHandler((s, e) => handler(s, new DragEventArgs(e))), handledEventsToo);
        }
    }

    public enum DropPosition { Before, After, Inside }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class DragDropState
    {
        public IEnumerable DraggedItems { get; set; }
        public DragDropKeyStates KeyStates { get; set; }
    }


    /// <summary>Decides what a list box may drag; derived behaviours override the check.</summary>
    public class ListBoxDragDropBehavior
    {
        public virtual bool CanStartDrag(DragDropState state) => state?.DraggedItems?.Cast<object>().Any() == true;
    }
}

namespace Telerik.Windows.Input.Touch
{
    public class TouchEventArgs : RoutedEventArgs
    {
        readonly System.Windows.Input.TouchEventArgs _inner;

        public TouchEventArgs(System.Windows.Input.TouchEventArgs inner) => _inner = inner;

        public TouchPoint GetTouchPoint(IInputElement relativeTo) => _inner.GetTouchPoint(relativeTo);
    }

    public delegate void TouchEventHandler(object sender, TouchEventArgs e);

    /// <summary>Two fingers: Factor is the ratio of their distance now to their distance when the pinch began.</summary>
    public class PinchEventArgs : RoutedEventArgs
    {
        readonly TouchDevice _first, _second;

        public PinchEventArgs(TouchDevice first, TouchDevice second, double factor)
        {
            _first = first;
            _second = second;
            Factor = factor;
        }

        public double Factor { get; }

        public TouchPoint GetTouchPoint1(IInputElement relativeTo) => _first.GetTouchPoint(relativeTo);
        public TouchPoint GetTouchPoint2(IInputElement relativeTo) => _second.GetTouchPoint(relativeTo);
    }

    public delegate void PinchEventHandler(object sender, PinchEventArgs e);

    /// <summary>Recognises pinch and tap-and-hold gestures from an element's WPF touch events.</summary>
    public static class TouchManager
    {
        static readonly TimeSpan HoldTime = TimeSpan.FromSeconds(1);
        const double HoldTolerance = 10;

        sealed class Tracker
        {
            public readonly List<TouchDevice> Touches = new();
            public double StartDistance;
            public bool Pinching;
            public DispatcherTimer HoldTimer;
            public Point HoldStart;
            public PinchEventHandler PinchStarted, PinchFinished;
            public TouchEventHandler TapAndHold;
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UIElement, Tracker> Trackers = new();

        public static void AddPinchStartedEventHandler(UIElement element, PinchEventHandler handler) => Get(element).PinchStarted += handler;
        public static void AddPinchFinishedEventHandler(UIElement element, PinchEventHandler handler) => Get(element).PinchFinished += handler;
        public static void AddTapAndHoldEventHandler(UIElement element, TouchEventHandler handler) => Get(element).TapAndHold += handler;

        static Tracker Get(UIElement element)
        {
            if (Trackers.TryGetValue(element, out var t)) return t;
            t = new Tracker();
            Trackers.Add(element, t);
            element.TouchDown += (s, e) => OnDown(element, t, e);
            element.TouchMove += (s, e) => OnMove(element, t, e);
            element.TouchUp += (s, e) => OnUp(element, t, e);
            return t;
        }

        static double Distance(Tracker t, UIElement element) => (t.Touches[0].GetTouchPoint(element).Position - t.Touches[1].GetTouchPoint(element).Position).Length;

        static void OnDown(UIElement element, Tracker t, System.Windows.Input.TouchEventArgs e)
        {
            element.CaptureTouch(e.TouchDevice);
            t.Touches.Add(e.TouchDevice);
            t.HoldTimer?.Stop();
            if (t.Touches.Count == 1)
            {
                t.HoldStart = e.GetTouchPoint(element).Position;
                t.HoldTimer = new DispatcherTimer { Interval = HoldTime };
                t.HoldTimer.Tick += (_, _) =>
                {
                    t.HoldTimer.Stop();
                    if (t.Touches.Count == 1) t.TapAndHold?.Invoke(element, new TouchEventArgs(e));
                };
                t.HoldTimer.Start();
            }
            else if (t.Touches.Count == 2)
            {
                t.StartDistance = Math.Max(1, Distance(t, element));
                t.Pinching = true;
                t.PinchStarted?.Invoke(element, new PinchEventArgs(t.Touches[0], t.Touches[1], 1.0));
            }
        }

        static void OnMove(UIElement element, Tracker t, System.Windows.Input.TouchEventArgs e)
        {
            if (t.Touches.Count == 1 && (e.GetTouchPoint(element).Position - t.HoldStart).Length > HoldTolerance)
                t.HoldTimer?.Stop();
        }

        static void OnUp(UIElement element, Tracker t, System.Windows.Input.TouchEventArgs e)
        {
            t.HoldTimer?.Stop();
            if (t.Pinching && t.Touches.Count == 2)
            {
                t.Pinching = false;
                t.PinchFinished?.Invoke(element, new PinchEventArgs(t.Touches[0], t.Touches[1], Distance(t, element) / t.StartDistance));
            }
            t.Touches.Remove(e.TouchDevice);
            element.ReleaseTouchCapture(e.TouchDevice);
        }
    }
}

namespace Telerik.Windows.Controls.Animation
{
    public enum AnimationDirection { In, Out }
    public enum SlideMode { Top, Bottom }

    public abstract class RadAnimation
    {
        public double SpeedRatio { get; set; } = 1;
        public AnimationDirection Direction { get; set; }

        /// <summary>Runs the animation on the element and calls completed at its end.</summary>
        public abstract void Play(FrameworkElement target, Action completed);
    }

    public class SlideAnimation : RadAnimation
    {
        public SlideMode SlideMode { get; set; }

        public override void Play(FrameworkElement target, Action completed)
        {
            var height = target.ActualHeight > 0 ? target.ActualHeight : 100;
            var offset = SlideMode == SlideMode.Bottom ? height : -height;
            var transform = target.RenderTransform as TranslateTransform ?? new TranslateTransform();
            target.RenderTransform = transform;
            var a = new System.Windows.Media.Animation.DoubleAnimation(Direction == AnimationDirection.In ? offset : 0, Direction == AnimationDirection.In ? 0 : offset, TimeSpan.FromMilliseconds(300)) { SpeedRatio = SpeedRatio };
            a.Completed += (_, _) => completed?.Invoke();
            transform.BeginAnimation(TranslateTransform.YProperty, a);
        }
    }

    /// <summary>
    /// Named animations of an element: none are set here, so an element shows and hides at once and
    /// Play calls its callback at once.
    /// </summary>
    public static class AnimationManager
    {
        public static bool Play(FrameworkElement target, string animationName) => Play(target, animationName, null);

        /// <summary>No animation plays: the callback runs at once and false is returned.</summary>
        public static bool Play(FrameworkElement target, string animationName, Action completeCallback)
        {
            // Telerik's AnimationManager looks the name up in the element's AnimationSelector and,
            // when an animation is found, starts it, returns true and runs the callback only when
            // it ends; this stub does no lookup at all.
            completeCallback?.Invoke();
            return false;
        }

        /// <summary>
        /// Empty in this stub; Telerik's AnimationManager stops the named animation if it is
        /// running on the element.
        /// </summary>
        public static void StopIfRunning(FrameworkElement target, string animationName) { }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Animation;

    public enum AlertScreenPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

    public class DesktopAlertParameters
    {
        public object Header { get; set; }
        public object Content { get; set; }
        /// <summary>Milliseconds before the alert closes by itself.</summary>
        public int ShowDuration { get; set; } = 5000;
        public Style DesktopAlertStyle { get; set; }
    }

    /// <summary>A small topmost window showing an alert's content, closing after its duration or on click.</summary>
    public class RadDesktopAlert : ContentControl
    {
        public object Header { get; set; }
        public int ShowDuration { get; set; } = 5000;
    }

    /// <summary>Shows desktop alerts stacked upward from a corner of the work area, AlertsDistance apart.</summary>
    public class RadDesktopAlertManager
    {
        readonly AlertScreenPosition _position;
        readonly Point _offset;
        readonly List<Window> _open = new();

        public RadDesktopAlertManager() : this(AlertScreenPosition.BottomRight, new Point()) { }

        public RadDesktopAlertManager(AlertScreenPosition position, Point offset)
        {
            _position = position;
            _offset = offset;
        }

        public double AlertsDistance { get; set; } = 5;
        public RadAnimation ShowAnimation { get; set; }
        public RadAnimation HideAnimation { get; set; }

        public void ShowAlert(DesktopAlertParameters parameters, bool useMultipleAlerts = true)
        {
            if (!useMultipleAlerts) CloseAllAlerts();
            var alert = new RadDesktopAlert { Content = parameters.Content, Header = parameters.Header, ShowDuration = parameters.ShowDuration, Padding = new Thickness(12, 8, 12, 8) };
            if (parameters.DesktopAlertStyle != null && parameters.DesktopAlertStyle.TargetType.IsInstanceOfType(alert)) alert.Style = parameters.DesktopAlertStyle;
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 400,
                Content = new Border { Background = SystemColors.InfoBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = alert },
            };
            window.MouseLeftButtonUp += (_, _) => Close(window);
            window.Closed += (_, _) =>
            {
                _open.Remove(window);
                Arrange();
            };
            _open.Add(window);
            window.Show();
            Arrange();
            ShowAnimation?.Play((FrameworkElement)window.Content, null);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, parameters.ShowDuration)) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                Close(window);
            };
            timer.Start();
        }

        public void CloseAllAlerts()
        {
            foreach (var w in _open.ToList()) w.Close();
        }

        void Close(Window window)
        {
            if (!_open.Contains(window)) return;
            if (HideAnimation != null) HideAnimation.Play((FrameworkElement)window.Content, window.Close);
            else window.Close();
        }

        void Arrange()
        {
            var area = SystemParameters.WorkArea;
            var bottom = _position is AlertScreenPosition.BottomLeft or AlertScreenPosition.BottomCenter or AlertScreenPosition.BottomRight;
            var y = bottom ? area.Bottom + _offset.Y : area.Top + _offset.Y;
            foreach (var w in _open)
            {
                w.UpdateLayout();
                w.Left = _position switch
                {
                    AlertScreenPosition.TopLeft or AlertScreenPosition.BottomLeft => area.Left + _offset.X,
                    AlertScreenPosition.TopCenter or AlertScreenPosition.BottomCenter => area.Left + (area.Width - w.ActualWidth) / 2 + _offset.X,
                    _ => area.Right - w.ActualWidth + _offset.X,
                };
                if (bottom)
                {
                    y -= w.ActualHeight;
                    w.Top = y;
                    y -= AlertsDistance;
                }
                else
                {
                    w.Top = y;
                    y += w.ActualHeight + AlertsDistance;
                }
            }
        }
    }
}

namespace Telerik.Windows.Persistence.Services
{
    public class CustomPropertyInfo
    {
        public CustomPropertyInfo(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }

        public string Name { get; }
        public Type PropertyType { get; }
    }

    /// <summary>Saves and restores properties of an object that the persistence framework cannot read by itself.</summary>
    public interface ICustomPropertyProvider
    {
        CustomPropertyInfo[] GetCustomProperties();
        void InitializeObject(object context);
        object InitializeValue(CustomPropertyInfo customPropertyInfo, object context);
        object ProvideValue(CustomPropertyInfo customPropertyInfo, object context);
        void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value);
    }
}

// Stand-in for Telerik UI for WPF: RadWindow (a WPF Window with Header, PreviewClosed/Closed carrying
// Telerik's event args, BringToFront and the minimize/maximize switches) and RadWindowInteropHelper.
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class WindowPreviewClosedEventArgs : EventArgs
    {
        public bool? Cancel { get; set; }
        public bool? DialogResult { get; set; }
    }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }

    public class RadWindow : Window
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(RadWindow), new PropertyMetadata(null, (d, e) => ((Window)d).Title = e.NewValue?.ToString()));

        bool _hideMinimize, _hideMaximize;

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>The window's icon: an ImageSource is shown in the title bar.</summary>
        public new object Icon
        {
            get => base.Icon;
            // Any value that is not an ImageSource becomes null here, so no icon shows, whereas
            // Telerik's RadWindow accepts any object as its icon.
            set => base.Icon = value as ImageSource;
        }

        /// <summary>Keeps the window inside the screen's work area while it is moved.</summary>
        public bool IsRestricted { get; set; }

        public bool HideMinimizeButton
        {
            get => _hideMinimize;
            set
            {
                _hideMinimize = value;
                UpdateResizeMode();
            }
        }

        public bool HideMaximizeButton
        {
            get => _hideMaximize;
            set
            {
                _hideMaximize = value;
                UpdateResizeMode();
            }
        }

        public event EventHandler<WindowPreviewClosedEventArgs> PreviewClosed;
        public new event EventHandler<WindowClosedEventArgs> Closed;

        /// <summary>
        /// Hiding only the minimize button leaves ResizeMode.CanResize, so both buttons still show
        /// in this stub, whereas Telerik's RadWindow hides just the minimize button.
        /// </summary>
        void UpdateResizeMode() => ResizeMode = _hideMaximize && _hideMinimize ? ResizeMode.NoResize : _hideMaximize ? ResizeMode.CanMinimize : ResizeMode.CanResize;

        public void BringToFront()
        {
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
            var topmost = Topmost;
            Topmost = true;
            Topmost = topmost;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            var args = new WindowPreviewClosedEventArgs { Cancel = e.Cancel, DialogResult = null };
            PreviewClosed?.Invoke(this, args);
            e.Cancel = args.Cancel == true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new WindowClosedEventArgs());
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (!IsRestricted || WindowState != WindowState.Normal) return;
            var area = SystemParameters.WorkArea;
            var left = Math.Max(area.Left, Math.Min(Left, area.Right - ActualWidth));
            var top = Math.Max(area.Top, Math.Min(Top, area.Bottom - ActualHeight));
            if (left != Left) Left = left;
            if (top != Top) Top = top;
        }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public static class RadWindowInteropHelper
    {
        public static readonly DependencyProperty ShowInTaskbarProperty =
            DependencyProperty.RegisterAttached("ShowInTaskbar", typeof(bool), typeof(RadWindowInteropHelper), new PropertyMetadata(false, (d, e) => { if (d is Window w) w.ShowInTaskbar = (bool)e.NewValue; }));

        public static void SetShowInTaskbar(DependencyObject obj, bool value) => obj.SetValue(ShowInTaskbarProperty, value);
    }
}

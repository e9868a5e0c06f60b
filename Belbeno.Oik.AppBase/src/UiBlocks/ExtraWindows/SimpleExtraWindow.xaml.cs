/*
 * A plain WPF Window serves as an extra window here. It implements IExtraWindow by forwarding to
 * the matching Window members, converting the header and icon types where they differ. It merges
 * the shared styles, blocks drag-and-drop onto itself and routes keys to the application's hot
 * keys. A class handler reports every left-button press to Bootstrapper, and gaining keyboard
 * focus asks the workspace to validate its focus.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.UiBlocks.HotKeys;
using Control = System.Windows.Controls.Control;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public partial class SimpleExtraWindow : IExtraWindow
    {
        Control IExtraWindow.Control => this;

        //---

        object IExtraWindow.Header { get => this.Title; set => this.Title = value?.ToString(); }
        /// <summary>
        /// The header becomes the Title through ToString, so a null header clears the title; an
        /// icon that is not an ImageSource is stored as null.
        /// </summary>
        object IExtraWindow.Icon { get => this.Icon; set => this.Icon = value as System.Windows.Media.ImageSource; }

        //---

        public IWorkspaceHolder WorkspaceHolder { get; }

        //---

        static SimpleExtraWindow()
        {
            // Registered once for the type, so it covers every instance.
            EventManager.RegisterClassHandler(typeof(SimpleExtraWindow), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ClassOnPreviewMouseLeftButtonDown));
        }

        private static void ClassOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Bootstrapper.LastMouseLeftButtonDownEventInfo.Apply(e.Timestamp, e.OriginalSource);
        }

        //---

        public SimpleExtraWindow(IWorkspaceHolder workspaceHolder)
        {
            WorkspaceHolder = workspaceHolder;

            // Merged before InitializeComponent so the resource references in the XAML resolve
            // when it loads.
            Resources.MergedDictionaries.Add(SharedResources.Dictionary);

            InitializeComponent();
        }

        //---

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // No drop effect and marked handled, so the window refuses every drop.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        //---

        void IExtraWindow.BringToFront()
        {
            // Switching Topmost off and on pushes the window to the top of the z-order; the saved
            // value is then restored, so a normal window does not stay topmost.
            var topMost = Topmost;
            Topmost = false;
            Topmost = true;
            Topmost = topMost;
        }

        void IExtraWindow.SetShowInTaskbar(bool value) => ShowInTaskbar = value;

        Rect IExtraWindow.GetWindowRectangle()
        {
            // for DPI-scaled screen, this appears to be working, but it might not be a perfect solution
            var point = PointToScreen(new Point(0,0));
            // PointToScreen returns physical pixels, so dividing by the DPI scale converts the
            // origin to device-independent units that match ActualWidth and ActualHeight. At 150%
            // scaling, a corner at (300, 150) pixels becomes (200, 100).
            var dpiInfo = VisualTreeHelper.GetDpi(this);
            var width = ActualWidth;
            var height = ActualHeight;
            // When the window is maximized, 16 is taken from each dimension, so a 1936 by 1096
            // window reports 1920 by 1080.
            if (WindowState == WindowState.Maximized) {
                width -= 16;
                height -= 16;
            }
            return new Rect(point.X / dpiInfo.DpiScaleX, point.Y / dpiInfo.DpiScaleY, width, height);
        }

        //---

        event System.EventHandler IExtraWindow.Activated { add => Activated += value; remove => Activated -= value; }

        WindowStartupLocation IExtraWindow.WindowStartupLocation => WindowStartupLocation;
        WindowState IExtraWindow.WindowState { get => WindowState; set => WindowState = value; }

        double IExtraWindow.Top { get => Top; set => Top = value; }
        double IExtraWindow.Left { get => Left; set => Left = value; }

        double IExtraWindow.Width { get => Width; set => Width = value; }
        double IExtraWindow.MinWidth { get => MinWidth; set => MinWidth = value; }
        double IExtraWindow.MaxWidth { get => MaxWidth; set => MaxWidth = value; }

        double IExtraWindow.Height { get => Height; set => Height = value; }
        double IExtraWindow.MinHeight { get => MinHeight; set => MinHeight = value; }
        double IExtraWindow.MaxHeight { get => MaxHeight; set => MaxHeight = value; }

        void IExtraWindow.Show() => Show();
        void IExtraWindow.Close() => Close();

        //---

        private void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var localContext = new HotKeysCollectorContext(this, WorkspaceHolder);
            var hotKey = Infrastructure.Instance.ResolveHotKey(localContext, e);
            // A key that resolves to nothing returns early and reaches the focused control as
            // usual.
            if (hotKey is null)
                return;

            Infrastructure.Instance.ExecuteHotKeyCommand(hotKey);
            // Marked handled so the focused control does not also process the key.
            e.Handled = true;
        }

        private void Window_OnIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only gaining focus triggers validation; a holder without a workspace is skipped.
            if ((bool) e.NewValue)
                WorkspaceHolder.Workspace?.ValidateFocus();
        }

        private void Window_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Covers focus that arrives at a child element rather than at the window itself.
            if ((bool) e.NewValue)
                WorkspaceHolder.Workspace?.ValidateFocus();
        }
    }
}

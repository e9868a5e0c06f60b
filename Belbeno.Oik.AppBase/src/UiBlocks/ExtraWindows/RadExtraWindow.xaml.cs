/*
 * A Telerik RadWindow serves as an extra window here. It implements IExtraWindow mostly by
 * forwarding each member to the matching RadWindow member, and it merges the shared styles. It
 * also blocks drag-and-drop onto itself and routes keyboard input to the application's hot keys. A
 * class handler reports every left-button press in any instance to Bootstrapper, and gaining
 * keyboard focus asks the workspace to validate its focus.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.UiBlocks.HotKeys;
using Control = System.Windows.Controls.Control;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public partial class RadExtraWindow : IExtraWindow
    {
        Control IExtraWindow.Control => this;

        public System.Uri IconUri
        {
            set {
                // A null URI leaves the current icon in place instead of clearing it.
                if (value != null)
                    Icon = new System.Windows.Media.Imaging.BitmapImage(value);
            }
        }

        public IWorkspaceHolder WorkspaceHolder { get; set; }

        //---

        static RadExtraWindow()
        {
            // Registered once per type in the static constructor, so the handler covers every
            // instance without a subscription for each window.
            EventManager.RegisterClassHandler(typeof(RadExtraWindow), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ClassOnPreviewMouseLeftButtonDown));
        }

        private static void ClassOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Bootstrapper.LastMouseLeftButtonDownEventInfo.Apply(e.Timestamp, e.OriginalSource);
        }

        public RadExtraWindow(IWorkspaceHolder workspaceHolder)
        {
            WorkspaceHolder = workspaceHolder;

            // Merged before InitializeComponent so the resources that the window's XAML refers to
            // are found when it loads.
            Resources.MergedDictionaries.Add(SharedResources.Dictionary);

            InitializeComponent();

        }
        
        //---

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Reports no drop effect and marks the event handled, so nothing can be dropped on the
            // window.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
        }

        //---

        void IExtraWindow.BringToFront()
        {
            base.BringToFront(); // yes, it's double call!
            base.BringToFront();
        }

        void IExtraWindow.SetShowInTaskbar(bool value) => RadWindowInteropHelper.SetShowInTaskbar(this, value);

        Rect IExtraWindow.GetWindowRectangle()
        {
            // Takes the top-left corner in screen coordinates from PointToScreen and combines it
            // with the rendered size; no DPI conversion is applied here.
            var point = PointToScreen(new Point(0,0));
            return new Rect(point.X, point.Y, ActualWidth, ActualHeight);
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

        object IExtraWindow.Header { get => Header; set => Header = value; }
        object IExtraWindow.Icon { get => Icon; set => Icon = value; }

        void IExtraWindow.Show() => Show();
        void IExtraWindow.Close() => Close();

        //---

        private void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The context pairs this window with its holder for hot-key resolution; a key that
            // resolves to nothing passes through to the focused control.
            var localContext = new HotKeysCollectorContext(this, WorkspaceHolder);
            var hotKey = Infrastructure.Instance.ResolveHotKey(localContext, e);
            if (hotKey is null)
                return;

            Infrastructure.Instance.ExecuteHotKeyCommand(hotKey);
            // Marked handled so the key that triggered a hot key does not also reach the focused
            // control.
            e.Handled = true;
        }

        private void Window_OnIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event fires on both gaining and losing focus. Only gaining focus triggers
            // validation, and a holder without a workspace is skipped.
            if ((bool) e.NewValue)
                WorkspaceHolder.Workspace?.ValidateFocus();
        }

        private void Window_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs the same check when focus enters any descendant, which covers focus that moves
            // straight to a child element.
            if ((bool) e.NewValue)
                WorkspaceHolder.Workspace?.ValidateFocus();
        }
    }
}

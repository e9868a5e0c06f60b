/*
 * Acts as the code-behind of the main shell window and connects its mouse, keyboard and focus
 * events to the shell's popup manager, hot-key dispatch and the current tab workspace. A static
 * constructor registers class-wide handlers. Each left mouse press on this window type, and
 * optionally keyboard focus moves on any Popup, updates the shared
 * Bootstrapper.LastMouseLeftButtonDownEventInfo record. Instance handlers either hide the popup
 * panel or set a clear-space signal that the following mouse-up consumes. The view model arrives
 * later through OnModelLoaded, so the focus handlers must cope with it still being null.
 */
using System.Windows;
using Telerik.Windows.Controls.Navigation;
using MahApps.Metro.Controls;
using System.Windows.Input;
using Tin.Core;
using AppBaseNs.UiBlocks.HotKeys;
using System.Windows.Controls.Primitives;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Serilog.Events;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.UiBlocks.MainWindow
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : MetroWindow, IMainWindowView
    {
        /// <summary>
        /// Runs once per type before the first instance exists; class handlers apply to every
        /// MainWindowView and every Popup, and WPF invokes them before instance handlers.
        /// </summary>
        static MainWindowView()
        {
            // The flag is read only here, so popup focus tracking depends on its value at type
            // initialization; later changes have no effect.
            if (CoreVars.IsPopupClosingService)
            {
                EventManager.RegisterClassHandler(typeof(Popup), UIElement.PreviewGotKeyboardFocusEvent, new RoutedEventHandler(Popup_PreviewGotKeyboardFocus));
                EventManager.RegisterClassHandler(typeof(Popup), UIElement.PreviewLostKeyboardFocusEvent, new RoutedEventHandler(Popup_PreviewLostKeyboardFocus));
            }
            EventManager.RegisterClassHandler(typeof(MainWindowView), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ClassOnPreviewMouseLeftButtonDown));
        }

        private static void Popup_PreviewGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            Bootstrapper.LastMouseLeftButtonDownEventInfo.OnPopupGotFocus();
        }

        private static void Popup_PreviewLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            Bootstrapper.LastMouseLeftButtonDownEventInfo.OnPopupLostFocus();
        }

        private static void ClassOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the timestamp and the original hit element of every left press inside any
            // MainWindowView.
            Bootstrapper.LastMouseLeftButtonDownEventInfo.Apply(e.Timestamp, e.OriginalSource);
        }

        private IMainWindow _viewModel;
        /// <summary>
        /// Selects between hiding the popup panel at once (true) and deferring the clear to
        /// mouse-up (false); it starts true.
        /// </summary>
        private bool _hard = true;

        public MainWindowView()
        {
            InitializeComponent();
            ShowInTaskbar = true;


        }

        #region IMainWindowView

        void IMainWindowView.OnModelLoaded(IMainWindow viewModel)
        {
            _viewModel = viewModel;
        }

        void IMainWindowView.DoStep1()
        {
            Visibility = Visibility.Hidden;
        }

        void IMainWindowView.DoStep2()
        {
            Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// As a tunneling preview event this reaches the popup manager before any child element can
        /// handle the click.
        /// </summary>
        private void Window_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            JoLog.Write(LogEventLevel.Debug, 99, 10, () =>
                $"MainWindowView_OnPreviewMouseLeftButtonDown source={e.Source} orig_source={e.OriginalSource} sender={sender}");

            if (_hard)
            {
                InfrastructureNs.Infrastructure.Instance.Shell.PopupManager.HidePanel();
            }
            else
            {
                // The signal is consumed by ClearSpaceIfSignaled in Window_OnMouseUp, so a press
                // followed by a release completes the clear.
                InfrastructureNs.Infrastructure.Instance.Shell.PopupManager.SetSignalOfClearSpace();
            }
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            InfrastructureNs.Infrastructure.Instance.Shell.PopupManager.ClearSpaceIfSignaled();
        }

        private void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Resolution uses a context with a null first argument plus the current tab workspace
            // holder; a null result means no binding, and the key keeps routing normally.
            HotKeyPresentation presentation = InfrastructureNs.Infrastructure.Instance.ResolveHotKey(new HotKeysCollectorContext(null, InfrastructureNs.Infrastructure.Instance.Shell.CurrentTabWorkspaceHolder), e);
            if (presentation == null)
                return;

            InfrastructureNs.Infrastructure.Instance.ExecuteHotKeyCommand(presentation);
            // Marking the key handled stops it from reaching the focused element once the hot-key
            // command has run.
            e.Handled = true;
        }

        private void Window_OnIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Before OnModelLoaded has run, or with no current workspace, the null-conditional
                // chain makes this a no-op.
                this._viewModel?.Shell?.CurrentTabWorkspace?.ValidateFocus();
            }
        }

        /// <summary>
        /// Covers focus moving into any descendant, whereas the previous handler fires only when
        /// the window itself gains focus.
        /// </summary>
        private void Window_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this._viewModel?.Shell?.CurrentTabWorkspace?.ValidateFocus();
            }
        }

        private void MainWindowView_OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void MainWindowView_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
    }
}

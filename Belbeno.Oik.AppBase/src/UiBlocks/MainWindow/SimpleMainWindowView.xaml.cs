/*
 * Main application window that routes mouse, keyboard and focus events to shared services. Its
 * static constructor registers class handlers that report keyboard focus entering or leaving any
 * Popup when CoreVars.IsPopupClosingService is set, and that record each left press in this window
 * with its timestamp and source in Bootstrapper.LastMouseLeftButtonDownEventInfo. Instance
 * handlers hide or mark popup panels on mouse down, clear them on mouse up, run resolved hot keys
 * on key down, and ask the current tab workspace to check focus when keyboard focus arrives.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AppBaseNs.UiBlocks.HotKeys;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace AppBaseNs.UiBlocks.MainWindow
{
    /// <summary>
    /// Interaction logic for SimpleMainWindowView.xaml
    /// </summary>
    public partial class SimpleMainWindowView : Window, IMainWindowView
    {
        /// <summary>
        /// Set by OnModelLoaded; before that, the focus handlers do nothing because of their
        /// null-conditional calls.
        /// </summary>
        private IMainWindow _viewModel;

        static SimpleMainWindowView()
        {
            if (CoreVars.IsPopupClosingService)
            {
                EventManager.RegisterClassHandler(typeof(Popup), PreviewGotKeyboardFocusEvent, new RoutedEventHandler(Popup_PreviewGotKeyboardFocus));
                EventManager.RegisterClassHandler(typeof(Popup), PreviewLostKeyboardFocusEvent, new RoutedEventHandler(Popup_PreviewLostKeyboardFocus));
            }
//выполняется раньше обработчиков в UserControls и выше в визуальном дереве
            EventManager.RegisterClassHandler(typeof(SimpleMainWindowView), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ClassOnPreviewMouseLeftButtonDown));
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
            Bootstrapper.LastMouseLeftButtonDownEventInfo.Apply( e.Timestamp, e.OriginalSource );
        }

        /// <summary>
        ///     Эти действия для предварительной очистки окна от устаревших окон
        ///     но при нажатии на другом приложении не происходит
        /// </summary>
        private bool _hard = true;
        public SimpleMainWindowView()
        {
            InitializeComponent();
            ShowInTaskbar = true;
        }

        void IMainWindowView.OnModelLoaded( IMainWindow viewModel )
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// DoStep1 hides the window, and DoStep2 shows it again.
        /// </summary>
        void IMainWindowView.DoStep1()
        {
            Visibility = Visibility.Hidden;
        }

        void IMainWindowView.DoStep2()
        {
            Visibility = Visibility.Visible;
        }

        private void Window_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            JoLog.Write( Serilog.Events.LogEventLevel.Information, 99, 10, () => $"MainWindowView_OnPreviewMouseLeftButtonDown source={e.Source} orig_source={e.OriginalSource} sender={sender}" );
            // With _hard set, the popup panel is hidden at once; otherwise only a signal is set,
            // and Window_OnMouseUp clears the space on release if it is still signaled.
            if (_hard)
            {
                Infrastructure.Instance.Shell.PopupManager.HidePanel();
            }
            else
            {
                Infrastructure.Instance.Shell.PopupManager.SetSignalOfClearSpace();
            }
        }

        private void Window_OnMouseUp( object sender, MouseButtonEventArgs e )
        {
            Infrastructure.Instance.Shell.PopupManager.ClearSpaceIfSignaled();
        }

        private void Window_OnPreviewKeyDown( object sender, KeyEventArgs e )
        {
            // A null extra window marks the context as the main window; the current tab's
            // workspace holder decides its design-mode flag.
            HotKeyPresentation hotKeyPresentation = Infrastructure.Instance.ResolveHotKey( new HotKeysCollectorContext( null, Infrastructure.Instance.Shell.CurrentTabWorkspaceHolder ), e );
            if (hotKeyPresentation == null)
            {
                return;
            }
            Infrastructure.Instance.ExecuteHotKeyCommand( hotKeyPresentation );
            // Handling the preview event also marks the paired KeyDown as handled, so a bound
            // chord is not also passed to the focused control.
            e.Handled = true;
        }

        private void Window_OnIsKeyboardFocusedChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // нельзя вызвать NextChildWorkspace потому, что начинает отбираться фокус, даже когда фокус приходит извне обратно
            if ((bool)e.NewValue)
            {
                // Only a gain of focus triggers the check.
                _viewModel?.Shell?.CurrentTabWorkspace?.ValidateFocus();
            }
        }

        private void Window_OnIsKeyboardFocusWithinChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // The same check runs when focus enters any element inside the window, not only the
            // window itself.
            if ((bool)e.NewValue)
            {
                _viewModel?.Shell?.CurrentTabWorkspace?.ValidateFocus();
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

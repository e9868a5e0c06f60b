/*
 * Drives the application's main window as a Caliburn.Micro conductor that hosts the shell. MEF
 * fills the imported services, then OnImportsSatisfied sets up the icon, the apps menu and the
 * stage label and activates the shell. OnViewLoaded hands the model to the view and records DPI
 * and virtual-screen bounds in the shared infrastructure. Window geometry lives in bindable
 * properties that ApplySettings sets and RefreshOneWay pushes out while a flag blocks values
 * written back. Activation subscribes to server connection and SQL state and starts a 500 ms timer
 * that animates a 13-frame connection icon; deactivation undoes both, and two display modes kept
 * apart by their toggles save and restore what they replace.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.Windows;
using Caliburn.Micro;
using Serilog.Events;
using Tin.Core.Commands;
using Tin.Core.Services;

namespace AppBaseNs.UiBlocks.MainWindow
{
    /// <summary>
    /// Exported to MEF under IMainWindow, so imports of that interface are satisfied with this
    /// class.
    /// </summary>
    [Export(typeof(IMainWindow))]
    [ViewType(typeof(MainWindowView))]
    public class MainWindowViewModel : SyncConductor<IShell>, IMainWindow, IPartImportsSatisfiedNotification
    {
        #region Поля

        /// <summary>
        /// Set only in OnViewLoaded; it stays null if the loaded view does not implement
        /// IMainWindowView.
        /// </summary>
        private IMainWindowView _view;

        /// <summary>
        /// MEF sets these private imports after construction, so none of them may be used in field
        /// initializers or a constructor.
        /// </summary>
        [Import]
        private IInfrastructureInternal _infr;

        [Import]
        private IShell _shell;

        [Import]
        private IServerService _serverService;

        [Import]
        private IResourceManager _resourceManager;

        /// <summary>
        /// Defaults in effect until ApplySettings replaces them: maximized, resizable, 1000 by 800
        /// at the origin.
        /// </summary>
        private WindowState _windowState = WindowState.Maximized;
        private ResizeMode _resizeMode = ResizeMode.CanResize;
        private double _width = 1000;
        private double _height = 800;
        private double _left;
        private double _top;
        private string _title = "Клиент10 «ОИК Диспетчер НТ»";
        private ImageSource _icon;
        private bool _isTitleBarVisible = true;
        /// <summary>
        /// True only while RefreshOneWay runs; the geometry and WindowState setters return early
        /// while it is set.
        /// </summary>
        private bool _inRefreshOneWay;
        private bool _isIconOnTitleBarVisible = true;
        /// <summary>
        /// Created on each activation in InitializeTitleBar and disposed in SuspendTitleBar; its
        /// callback advances the animation phase.
        /// </summary>
        private System.Threading.Timer _connectivityTimer;
        private bool _isServerOnline;
        private bool _isSqlReadOnly;
        /// <summary>
        /// Index into both connection icon arrays, kept in 0..12 by the ServerOnlinePhase setter.
        /// </summary>
        private int _serverOnlinePhase;
        private string _appStageString;

        #endregion

        #region Свойства

        /// <summary>
        /// Passed through from the infrastructure, so the view can bind to the overlay owned there.
        /// </summary>
        public LockOverlayViewModel LockOverlay
        {
            get { return _infr.LockOverlay; }
        }

        public IShell Shell
        {
            get { return _shell; }
        }

        public WindowState WindowState
        {
            get { return _windowState; }

            set
            {
                // Writes arriving while RefreshOneWay pushes values out are dropped, so a binding
                // echo cannot overwrite state that ApplySettings just set.
                if (_inRefreshOneWay)
                    return;

                if (value == _windowState)
                    return;
                _windowState = value;
                NotifyOfPropertyChange(() => WindowState);

                // Restoring to Normal ends full-screen mode; if it was on, IsFullScreen then sets
                // WindowState to the state saved on entry, so with Maximized saved the window ends
                // up maximized again, and with Normal saved it stays Normal.
                if (value == WindowState.Normal)
                    IsFullScreen = false;
            }
        }

        public ResizeMode ResizeMode
        {
            get { return _resizeMode; }

            set
            {
                _resizeMode = value;
                NotifyOfPropertyChange(() => ResizeMode);
            }
        }

        public double Width
        {
            get { return _width; }

            set
            {
                // Same early return and equality check as WindowState; Height, Left and Top follow
                // the same pattern.
                if (_inRefreshOneWay)
                    return;

                if (value == _width)
                    return;
                _width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        public double Height
        {
            get { return _height; }

            set
            {
                if (_inRefreshOneWay)
                    return;

                if (value == _height)
                    return;
                _height = value;
                NotifyOfPropertyChange(() => Height);
            }
        }

        public double Left
        {
            get { return _left; }

            set
            {
                if (_inRefreshOneWay)
                    return;

                if (value == _left)
                    return;
                _left = value;
                NotifyOfPropertyChange(() => Left);
            }
        }

        public double Top
        {
            get { return _top; }

            set
            {
                if (_inRefreshOneWay)
                    return;

                if (value == _top)
                    return;
                _top = value;
                NotifyOfPropertyChange(() => Top);
            }
        }

        public string Title
        {
            // Rebuilt by UpdateConnectivity with the current server name; this setter notifies
            // even when the value is unchanged.
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public ImageSource Icon
        {
            // Filled in OnImportsSatisfied from the Logo48 resource only if nothing set it
            // earlier.
            get => _icon;

            set
            {
                _icon = value;
                NotifyOfPropertyChange(() => Icon);
            }
        }

        #endregion

        #region Основные методы

        #region Основные

        /// <summary>
        /// Called by MEF once the imports are set, so _infr, _shell, _serverService and
        /// _resourceManager are usable here. The infrastructure learns of the window first. Next
        /// the full-screen baseline is taken and the menu and stage text are built, and only then
        /// is the shell activated.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // With a bootstrapper stopwatch present, three log entries mark the start, middle and
            // end of this method in milliseconds since startup; without it nothing is logged.
            var watch = _infr.AppLoadingContext.Bootstrapper.Watch;

            if (watch != null)
                JoLog.Write(LogEventLevel.Information, 10, 20, () =>
                    $"From Start = {watch.ElapsedMilliseconds} ms, Main Window: OnImportsSatisfied BEG");

            _infr.OnMainWindowCreated(this);

            if (_icon == null)
                _icon = _resourceManager.GetBitmap("Resources/Icons/Logo48.png");
            
            // Without this, leaving full screen before any settings are applied would restore
            // Normal, the enum default, instead of the initial Maximized state.
            _preFullScreenWindowState = _windowState;

            RegisterAppsContextMenu();
            RegisterAppStageString();

            if (watch != null)
                JoLog.Write(LogEventLevel.Information, 10, 20, () =>
                    $"From Start = {watch.ElapsedMilliseconds} ms, Main Window: OnImportsSatisfied x");

            // Comes last so the shell is activated only after the apps menu and stage text exist.
            ActivateItem(_shell);

            if (watch != null)
                JoLog.Write(LogEventLevel.Information, 10, 20, () =>
                    $"From Start = {watch.ElapsedMilliseconds} ms, Main Window: OnImportsSatisfied END");
        }

        /// <summary>
        /// InitializeTitleBar adds handlers and a new timer on every call and OnDeactivate removes
        /// them, so this relies on activation and deactivation alternating.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            // The counterpart of SuspendTitleBar in OnDeactivate: the connection indicator follows
            // the server.
            InitializeTitleBar();
        }

        protected override void OnDeactivate(bool close)
        {
            // Suspends before the base deactivation, stopping server events and the animation
            // timer first.
            SuspendTitleBar();
            base.OnDeactivate(close);
        }

        protected override void OnViewLoaded(object view)
        {
            var watch = _infr.AppLoadingContext.Bootstrapper.Watch;

            if (watch != null)
                JoLog.Write(LogEventLevel.Information, 10, 20, () =>
                    $"From Start = {watch.ElapsedMilliseconds} ms, Main Window: OnViewLoaded BEG");

            base.OnViewLoaded(view);

            // When the cast fails _view is null and OnModelLoaded is skipped.
            _view = view as IMainWindowView;
            _view?.OnModelLoaded(this);

            if (view is not UIElement uiElement)
                return;

            // Without a presentation source there is no device transform; the method then returns
            // and the DPI values in the infrastructure stay as they were.
            var compositionTarget = PresentationSource.FromVisual(uiElement)?.CompositionTarget;
            if (compositionTarget == null)
                return;

            // M11 is the horizontal device scale; at 150% scaling it is 1.5, giving 96 * 1.5 = 144
            // DPI. Only the X scale feeds both stored values.
            var dpiRatio = compositionTarget.TransformToDevice;

            var dpi = 96 * dpiRatio.M11;

            var infr = Infrastructure.Instance;
            infr.DpiRatio = dpiRatio.M11;
            infr.Dpi = dpi;
            // Stores the bounds spanning all monitors as reported by SystemParameters.
            infr.WpfVirtualScreen = new Rect(new Point(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop),
                new Size(SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));

            if (watch != null)
                JoLog.Write(LogEventLevel.Information, 10, 20, () =>
                    $"From Start = {watch.ElapsedMilliseconds} ms, Main Window: OnViewLoaded END");
        }

        #endregion

        /// <summary>
        /// When DebugUtils.IsFix1 is set, the passed settings are ignored and ApplySettings falls
        /// back to its fixed defaults.
        /// </summary>
        public void ReConfigureMainWindow(MainWindowSettings settings)
        {
            if (Belbeno.Oik.Utils.DebugUtils.IsFix1)
                ApplySettings(null);
            else
                ApplySettings(settings);
        }

        /// <summary>
        /// Goes through the public setters, so a Normal state can also end full-screen mode. A null
        /// argument yields a Normal 1400 by 800 window at the origin.
        /// </summary>
        private void ApplySettings(MainWindowSettings settings)
        {
            if (settings != null)
            {
                Top = settings.Top;
                Left = settings.Left;
                Width = settings.Width;
                Height = settings.Height;
                WindowState = settings.WindowState;
            }
            else
            {
                Top = 0;
                Left = 0;
                Width = 1400;
                Height = 800;
                WindowState = WindowState.Normal;
            }

            // Resyncs the full-screen baseline with the newly applied state, so a later
            // full-screen exit returns to it.
            _preFullScreenWindowState = _windowState;

            // The setters above already notified; this re-raises every property while the geometry
            // setters ignore writes.
            RefreshOneWay();
        }

        private void RefreshOneWay()
        {
            // try/finally clears the flag even if a handler throws during Refresh; otherwise the
            // geometry setters would ignore every later write.
            _inRefreshOneWay = true;

            try
            {
                this.Refresh();
            }
            finally
            {
                _inRefreshOneWay = false;
            }
        }

        /// <summary>
        /// Requires OnViewLoaded to have set _view; before that this call dereferences null.
        /// </summary>
        void IMainWindow.DoStep1()
        {
            _view.DoStep1();
        }

        void IMainWindow.DoStep2()
        {
            _view.DoStep2();
        }

        #endregion

        #region Заголовок окна

        public bool IsTitleBarVisible
        {
            get => _isTitleBarVisible;
            set
            {
                if (_isTitleBarVisible == value)
                    return;
                _isTitleBarVisible = value;
                NotifyOfPropertyChange(() => IsTitleBarVisible);
            }
        }

        public bool IsIconOnTitleBarVisible
        {
            get => _isIconOnTitleBarVisible;
            set
            {
                if (_isIconOnTitleBarVisible == value)
                    return;
                _isIconOnTitleBarVisible = value;
                NotifyOfPropertyChange(() => IsIconOnTitleBarVisible);
            }
        }

        /// <summary>
        /// Subscribes first, then reads the current connection and SQL state directly, so the
        /// indicator is right without waiting for an event. The timer fires at once and then every
        /// 500 ms on a thread-pool thread.
        /// </summary>
        public void InitializeTitleBar()
        {
            _serverService.IsConnectedChanged.AddHandler(UpdateConnectivity);
            _serverService.SqlConnectionStateChanged.AddHandler(UpdateSqlState);
            UpdateConnectivity(_serverService.IsConnected);
            UpdateSqlState(_serverService.SqlConnectionState);
            _connectivityTimer = new System.Threading.Timer(AnimateConnectivityTick, null, 0, 500);
            IsIconOnTitleBarVisible = true;
        }

        /// <summary>
        /// The null-conditional access lets this run even if the server service import or the timer
        /// was never set.
        /// </summary>
        public void SuspendTitleBar()
        {
            _serverService?.IsConnectedChanged.RemoveHandler(UpdateConnectivity);
            _serverService?.SqlConnectionStateChanged.RemoveHandler(UpdateSqlState);
            _connectivityTimer?.Dispose();
            IsIconOnTitleBarVisible = false;
        }

        /// <summary>
        /// Frames are loaded once per instance at construction; the on and read-only arrays hold 13
        /// frames each.
        /// </summary>
        private readonly BitmapImage _connectIconOff = new(ImageUri.GetConnectUri("ConnectOffSmall"));

        private readonly BitmapImage[] _connectIconsOn = new[]
        {
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall1")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall2")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall3")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall4")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall5")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall6")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall7")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall8")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall9")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall10")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall11")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall12")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectOnSmall13")),
        };

        private readonly BitmapImage[] _connectIconsReadonly = new[]
        {
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall1")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall2")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall3")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall4")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall5")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall6")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall7")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall8")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall9")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall10")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall11")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall12")),
            new BitmapImage(ImageUri.GetConnectUri("ConnectReadOnlySmall13")),
        };

        /// <summary>
        /// Offline shows the single off icon whatever the phase. Online takes the current phase's
        /// frame from the normal or read-only set. The phase is bounded by _connectIconsOn's
        /// length, which fits _connectIconsReadonly because both hold 13 frames.
        /// </summary>
        public BitmapImage ConnectivityIcon
        {
            get
            {
                if (!_isServerOnline)
                    return _connectIconOff;
                return !_isSqlReadOnly ? _connectIconsOn[_serverOnlinePhase] : _connectIconsReadonly[_serverOnlinePhase];
            }
        }

        /// <summary>
        /// Uses the same offline and read-only split as ConnectivityIcon, so icon and tooltip
        /// describe the same state.
        /// </summary>
        public string ConnectivityToolTip
        {
            get
            {
                if (!_isServerOnline)
                    return "Сервер оффлайн";
                return !_isSqlReadOnly
                    ? "Сервер онлайн"
                    : "Активен резервный сервер" + System.Environment.NewLine +
                      "Запись в базу данных запрещена";
            }
        }

        public bool IsServerOnline
        {
            get => _isServerOnline;
            set
            {
                if (_isServerOnline == value)
                    return;
                _isServerOnline = value;
                // Going online restarts the animation at the first frame; icon and tooltip are
                // notified because both depend on this flag.
                if (IsServerOnline)
                    ServerOnlinePhase = 0;
                NotifyOfPropertyChange(() => IsServerOnline);
                NotifyOfPropertyChange(() => ConnectivityIcon);
                NotifyOfPropertyChange(() => ConnectivityToolTip);
            }
        }

        public bool IsSqlReadOnly
        {
            get => _isSqlReadOnly;
            set
            {
                if (_isSqlReadOnly == value)
                    return;
                _isSqlReadOnly = value;
                NotifyOfPropertyChange(() => IsSqlReadOnly);
                NotifyOfPropertyChange(() => ConnectivityIcon);
                NotifyOfPropertyChange(() => ConnectivityToolTip);
            }
        }

        public int ServerOnlinePhase
        {
            get => _serverOnlinePhase;
            set
            {
                if (_serverOnlinePhase == value)
                    return;
                // Wraps the animation: any value outside 1..12 becomes 0. Incrementing from 12
                // gives 13, which fails the bound and resets to 0, so one cycle is 13 ticks, 6.5 s
                // at the 500 ms timer.
                if (value > 0 && value < _connectIconsOn.Length)
                    _serverOnlinePhase = value;
                else
                    _serverOnlinePhase = 0;
                NotifyOfPropertyChange(() => ServerOnlinePhase);
                NotifyOfPropertyChange(() => ConnectivityIcon);
                NotifyOfPropertyChange(() => ConnectivityToolTip);
            }
        }

        /// <summary>
        /// Sets the online flag at once, then awaits the server name and rebuilds the title when it
        /// arrives. A null or empty domain gives a title starting with the no-connection text;
        /// otherwise domain D and name S give D\S followed by the product title.
        /// </summary>
        private async void UpdateConnectivity(bool isServerOnline)
        {
            IsServerOnline = isServerOnline;

            var (serverDomain, serverName) = await _infr.OikDataApi.GetCurrentServerName();

            var serverFullName = string.IsNullOrEmpty(serverDomain) 
                ? "Нет связи" 
                : serverDomain + "\\" + serverName;

            Title = serverFullName + " — Клиент10 «ОИК Диспетчер НТ»";
        }

        private void UpdateSqlState(SqlConnectionState state)
        {
            // Writes the field directly without raising notifications; icon and tooltip show the
            // change on their next notification, such as the following timer tick while online.
            _isSqlReadOnly = state == SqlConnectionState.ReadOnly;
        }

        private void AnimateConnectivityTick(object state)
        {
            // Runs on the timer thread; while offline the phase is left unchanged, and
            // IsServerOnline resets it to 0 on reconnect.
            if (IsServerOnline)
                ServerOnlinePhase++;
        }

        #endregion

        #region Панель приложений

        /// <summary>
        /// Bound list filled by RegisterAppsContextMenu, which only appends.
        /// </summary>
        public IObservableCollection<ItemBase> AppsContextMenu { get; } = new BindableCollection<ItemBase>();

        /// <summary>
        /// Adds eleven entries in display order; each command opens its document in a new shell tab
        /// by its VarKeys key, reading _shell when invoked.
        /// </summary>
        private void RegisterAppsContextMenu()
        {
            AddAppsContextMenuItem("Каталог документов",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.DocumentsCatalog)));

            AddAppsContextMenuItem("Монитор тревог",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.Alerts)));

            AddAppsContextMenuItem("Архив событий",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.EventsArchive)));
            
            AddAppsContextMenuItem("База телеметрии",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.TmTreeBrowser))); 
            
            AddAppsContextMenuItem("Пользовательские списки", 
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.TmTagLists)));

            AddAppsContextMenuItem("Контроль сигналов", 
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.TmStatusLookup)));

            AddAppsContextMenuItem("Контроль измерений",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.TmAnalogLookup)));

            AddAppsContextMenuItem("Графики", 
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.SimpleGraph)));

            AddAppsContextMenuItem("Карта",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.MapV2)));

            AddAppsContextMenuItem("Плакаты и значки",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.Placards)));

            AddAppsContextMenuItem("Оперативные журналы",
                new RelayCommand(_ => _shell.OpenDocumentInNewTab(VarKeys.Operj)));
        }

        /// <summary>
        /// Wraps a name and command in a CommandItem and appends it; duplicate names are not
        /// checked.
        /// </summary>
        private void AddAppsContextMenuItem(string name, ICommand command)
        {
            AppsContextMenu.Add(new CommandItem()
            {
                DisplayName = name,
                Command = command
            });
        }

        #endregion
        
        #region Строка состояния

        /// <summary>
        /// Строка состояния, показывающая, в какой стадии развития приложения мы находимся.
        /// </summary>
        public string AppStageString
        {
            get { return _appStageString; }

            private set
            {
                _appStageString = value;
                NotifyOfPropertyChange(() => AppStageString);
            }
        }

        /// <summary>
        /// Maps the infrastructure's stage to the status text once at startup; any stage other than
        /// Dev, Alpha or Beta yields an empty string.
        /// </summary>
        private void RegisterAppStageString()
        {
            string appStageString;

            switch (_infr.AppStage)
            {
                case AppStage.Dev:
                    appStageString = "Версия для разработчиков";
                    break;
                case AppStage.Alpha:
                    appStageString = "Альфа-версия для тестирования";
                    break;
                case AppStage.Beta:
                    appStageString = "Бета-версия для тестирования";
                    break;
                default:
                    appStageString = "";
                    break;
            }
            AppStageString = appStageString;
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Starts collapsed; ShowModalOverlay and HideModalOverlay switch it, and the setter skips
        /// notification when nothing changes.
        /// </summary>
        private Visibility _modalOverlayVisibility = Visibility.Collapsed;

        public Visibility ModalOverlayVisibility
        {
            get { return _modalOverlayVisibility; }
            set
            {
                if (_modalOverlayVisibility == value)
                    return;
                _modalOverlayVisibility = value;
                NotifyOfPropertyChange(() => ModalOverlayVisibility);
            }
        }

        public void ShowModalOverlay()
        {
            ModalOverlayVisibility = Visibility.Visible;
        }

        public void HideModalOverlay()
        {
            ModalOverlayVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the shell flag and hides the title bar together. Entering saves the current state
        /// and maximizes; leaving restores the saved state. The field is updated before WindowState
        /// changes, so a Normal restore reaches the WindowState setter with full screen already off
        /// and does not recurse.
        /// </summary>
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                if (value == _isFullScreen)
                    return;

                _isFullScreen = value;

                Shell.IsFullScreen = value;
                IsTitleBarVisible = !value;

                if (value)
                {
                    _preFullScreenWindowState = WindowState;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    WindowState = _preFullScreenWindowState;
                }
                
                NotifyOfPropertyChange("IsFullScreen");
            }
        }

        /// <summary>
        /// Window state restored when full screen ends; resynced by OnImportsSatisfied and
        /// ApplySettings.
        /// </summary>
        private WindowState _preFullScreenWindowState;

        private bool _isFullScreen;

        /// <summary>
        /// Does nothing while full virtual screen is on, keeping the two modes apart; the property
        /// setters alone do not enforce this.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (IsFullVirtualScreen)
                return;

            IsFullScreen = !IsFullScreen;
        }

        /// <summary>
        /// Spans all monitors by switching to Normal with NoResize and setting the bounds to the
        /// virtual screen. Entering saves state and rectangle; leaving restores ResizeMode first,
        /// then the rectangle, then the state.
        /// </summary>
        public bool IsFullVirtualScreen
        {
            get { return _isFullVirtualScreen; }
            set
            {
                if (value == _isFullVirtualScreen)
                    return;

                _isFullVirtualScreen = value;
                
                Shell.IsFullScreen = value;
                IsTitleBarVisible = !value;

                if (value)
                {
                    _preFullVirtualScreenWindowState = WindowState;
                    // Captured before any bounds change, so leaving restores the window exactly
                    // where it was.
                    _preFullVirtualScreenRect = new Rect(Left, Top, Width, Height);

                    ResizeMode = ResizeMode.NoResize;

                    Left = SystemParameters.VirtualScreenLeft;
                    Top = SystemParameters.VirtualScreenTop;
                    Width = SystemParameters.VirtualScreenWidth;
                    Height = SystemParameters.VirtualScreenHeight;
                    // Setting Normal also runs the IsFullScreen reset in the WindowState setter, a
                    // no-op while the toggles keep full screen off in this mode.
                    WindowState = WindowState.Normal;
                }
                else
                {
                    ResizeMode = ResizeMode.CanResize;
                    
                    Left = _preFullVirtualScreenRect.Left;
                    Top = _preFullVirtualScreenRect.Top;
                    Width = _preFullVirtualScreenRect.Width;
                    Height = _preFullVirtualScreenRect.Height;
                    WindowState = _preFullVirtualScreenWindowState;
                }

                NotifyOfPropertyChange("IsFullVirtualScreen");
            }
        }

        private WindowState _preFullVirtualScreenWindowState;

        private Rect _preFullVirtualScreenRect;

        private bool _isFullVirtualScreen;

        /// <summary>
        /// Mirror of ToggleFullScreen: ignored while full screen is on.
        /// </summary>
        public void ToggleFullVirtualScreen()
        {
            if (IsFullScreen)
                return;

            IsFullVirtualScreen = !IsFullVirtualScreen;
        }

        #endregion
    }
}

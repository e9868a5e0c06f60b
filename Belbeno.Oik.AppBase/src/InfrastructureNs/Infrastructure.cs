/*
 * Holds the desktop client's services and drives its start, login, shell set-up and shutdown.
 * StartAsync first runs Initialize, which builds the services, fills the two registrators, runs
 * the modules in three phases and reads the factories from attributes before sorting them. It then
 * shows the login dialog; once OnLoginSucceeded has handed the connection id and the SQL
 * connection factory to OikDataApi and the server service, OnLoginDoneAsync starts the services.
 * Side and popup items gathered during Initialize wait in lists until OnShellLoadedBegin adds them
 * to the shell. TmCid is shared state in which 0 means no connection.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.GridBarNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.UiBlocks.Popups;
using AppBaseNs.UiBlocks.SidePanels;
using AppBaseNs.Windows;
using AutoMapper;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Caliburn.Micro;
using XLoadOptions = System.Xml.Linq.LoadOptions;
using ILoginInfo = AppBaseNs.Interfaces.ILoginInfo;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// The desktop client's central services, one per process (Instance). The bootstrapper creates
    /// the application's subclass and calls StartAsync: it makes the services and the Tm library's
    /// data API, exports them to the MEF container (ServicesPack1/2Registrator), runs the modules'
    /// IInitialModule steps, registers the document and widget factories the classes declare by
    /// attributes, shows the login window, connects the data API to the TM server and the database,
    /// then opens the main window with the shell.
    /// </summary>
    public abstract partial class Infrastructure : PropertyChangedBase, IInfrastructureInternal
    {
        /// <summary>
        /// One stopwatch shared by every StartWatch caller; each call restarts it, so overlapping
        /// timings reset each other.
        /// </summary>
        private readonly Stopwatch _watch = new();
        /// <summary>
        /// Handlers queued by ExecuteAfterAppLoaded while the main window is not yet shown;
        /// StartAsync runs them once and then clears the list.
        /// </summary>
        private readonly List<EventHandler> _afterAppLoadedHandlers = [];
        /// <summary>
        /// Kept as the concrete type so Start and Stop can be called here, while other code only
        /// sees the IAppTimers view.
        /// </summary>
        private readonly AppTimers _appTimers = new();
        private IWindowManager _windowManager;
        /// <summary>
        /// Set only by StartAsync after the main window is shown; from then on
        /// ExecuteAfterAppLoaded runs handlers at once instead of queuing them.
        /// </summary>
        private bool _isAppLoaded;
        /// <summary>
        /// Filled by RegisterFactoriesFromAttributes during Initialize and held until
        /// OnShellLoadedBegin, when the shell's side panel manager exists to take them.
        /// </summary>
        private readonly List<(string ItemId, IDocFactory Factory, SideDocumentAttribute Attribute)> _sideItems = [];
        /// <summary>
        /// Keeps the factory definition rather than only the factory, so OnShellLoadedBegin can
        /// still replace its creator through SetConf.
        /// </summary>
        private readonly List<(string ItemId, IDocFactoryDef<IDocument> Factory, PopupDocumentAttribute Attribute)> _popupItems = [];
        /// <summary>
        /// Side panel item id that ShowWidgetSettings looks up; if the shell has no item with this
        /// id, widget settings are not shown.
        /// </summary>
        private const string WidgetEditorItemId = "WidgetEditor";

        protected Infrastructure()
        {
            // Each construction overwrites the static Instance, so the object created last is the
            // one every other caller reaches.
            Instance = this;
        }

        /// <summary>
        /// Null until the application's subclass has been constructed.
        /// </summary>
        public static Infrastructure Instance { get; private set; }

        #region Services

        public IShell Shell { get; private set; }
        public IMainWindow MainWindow { get; private set; }
        public IGlobalModalService WindowModalService { get; private set; }
        /// <summary>
        /// Created with the object rather than in Initialize, so it already exists when Initialize
        /// hands it to the first registrator.
        /// </summary>
        public IToastService ToastService { get; } = new ToastServiceProxy();
        public IUserService UserService { get; private set; }
        /// <summary>
        /// The public interface and the internal concrete property are the same object, created in
        /// Initialize.
        /// </summary>
        public IServerService ServerService => ServerServiceInternal;
        internal ServerService ServerServiceInternal { get; private set; }
        public IMqService MqService { get; private set; }
        public IDbFileService DbFileService { get; private set; }
        public ITmEventBroker TmEventBroker => TmEventBrokerInternal;
        internal TmEventBroker TmEventBrokerInternal { get; private set; }
        /// <summary>
        /// Gives subclasses the same broker that Initialize creates and OnLoginDoneAsync starts.
        /// </summary>
        protected TmEventBroker TmEventBrokerProtected => TmEventBrokerInternal;
        public ISoundService SoundService { get; private set; }
        public IEventAggregator EventAggregator { get; private set; }
        public IAppTimers AppTimers => _appTimers;
        public IMapper Mapper { get; private set; }
        public DbService DbService { get; private set; }
        public DataContext DataContext { get; private set; }
        public LockOverlayViewModel LockOverlay { get; private set; }

        /// <summary>
        /// Exists from construction; Initialize exports it and its TmsApi, and OnLoginSucceeded
        /// later gives it the connection id and the SQL connection factory.
        /// </summary>
        public OikDataApi OikDataApi { get; } = new();
        IOikDataApi ICommonInfrastructure.OikDataApi => OikDataApi;
        public OikSqlApi OikSqlApi { get; } = new();

        /// <summary>
        /// Separate registries for documents and widgets; RegisterFactoriesFromAttributes fills
        /// both, the subclass hooks may change them, and Initialize sorts them last.
        /// </summary>
        public IDocFactoryService<IDocument> RegularDocFactoryService { get; } = new DocFactoryService<IDocument>(DocumentRoles.Regular);
        public IDocFactoryService<IWidget> WidgetFactoryService { get; } = new DocFactoryService<IWidget>(DocumentRoles.Widgets);
        public IWorkspaceSingletonManager WorkspaceSingletonManager { get; private set; }
        public ISidePanelManager SidePanelManager { get; private set; }
        public IPopupManager PopupManager { get; private set; }

        public EventHandlerCollection<EnumBarModifyingType, IGridBar> BarModifiedEvent { get; } = new();
        public EventHandlerCollection ModelTopologyTracesChanged { get; } = new();

        #endregion Services

        #region State

        public ILoginInfo LoginInfo => _loginInfo;
        /// <summary>
        /// Replaced by OnLoginSucceeded; until then an empty LoginInfo, so the folder paths built
        /// from it fall back to "_" where a value is null or empty.
        /// </summary>
        private LoginInfo _loginInfo = new();
        /// <summary>
        /// Stays 0 while there is no TM connection; ReLoginAsync resets it to 0, and
        /// ReOpenSqlRedirector returns false while it is 0.
        /// </summary>
        public int TmCid { get; private set; }
        public TmUserInfo TmUserInfo { get; private set; }
        public AppLoadingContext AppLoadingContext { get; private set; }
        public AppStage AppStage => AppStageInfo.Current;
        /// <summary>
        /// Falls back to version 0.0 when there is no entry assembly or it has no version.
        /// </summary>
        public Version AppBuildVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        /// <summary>
        /// Taken from the entry assembly file's last write time, or from this library's file when
        /// there is no entry assembly.
        /// </summary>
        public DateTime AppBuildDateTime { get; } = File.GetLastWriteTime(Assembly.GetEntryAssembly()?.Location ?? typeof(Infrastructure).Assembly.Location);
        /// <summary>
        /// False before Initialize has created the server service, because the null-conditional
        /// yields null and null is not equal to true.
        /// </summary>
        public bool IsConnected => ServerServiceInternal?.IsConnected == true;
        /// <summary>
        /// Set at the end of every OnLoginDoneAsync; a later login reads it to skip starting the
        /// message bus and the sound again.
        /// </summary>
        public bool IsLoginAfterDone { get; private set; }
        public bool InShutdown { get; private set; }
        public bool InReLogin { get; private set; }
        public bool IsUiFreezed { get; private set; }
        public bool IsUiLocked { get; private set; }
        public bool InEditUiProfiles { get; set; }
        public bool NeedCheckUiProfile { get; set; }

        /// <summary>The settings kept on this machine (login, theme, exit confirmation).</summary>
        public LocalSettingsDto LocalSettings => _localSettings;
        /// <summary>
        /// Static, so the settings are read once when the type is first used and are shared by
        /// every instance; every change made here is written back with LocalSettingsDto.Save.
        /// </summary>
        private static readonly LocalSettingsDto _localSettings = LocalSettingsDto.ReadOrDefault();

        /// <summary>The user's password as the login saved it, encoded with XzKey.</summary>
        public static ChunkedBytes XzBytes { get; set; }
        public static byte[] XzKey { get; set; }

        #endregion State

        #region Local settings

        /// <summary>
        /// The theme is written to disk at once, not kept until the application exits.
        /// </summary>
        public void UpdateLocalSettings(SettingsTheme themeId)
        {
            _localSettings.ThemeId = themeId;
            LocalSettingsDto.Save(_localSettings);
        }

        /// <summary>The server inputs used before, newest first; null when there are none.</summary>
        public List<string> TryGetInputList(InputApplication application)
        {
            // Any application value other than MainServer selects the backup server history.
            var list = application == InputApplication.MainServer ? _localSettings.MainServerList : _localSettings.BackupServerList;
            // Cast followed by ToList builds a new list, so callers who change it do not change
            // the stored history.
            return list == null || list.Count == 0 ? null : list.Cast<string>().ToList();
        }

        /// <summary>
        /// Keeps the login form's values for the next start; a successful login also puts the
        /// server inputs first in their histories.
        /// </summary>
        public void SaveLoginSettings(LoginInfo loginInfo, bool isLoginOk)
        {
            // The form's values are stored even when the login failed, so the next start shows
            // what was typed last.
            _localSettings.MainServerInput = loginInfo.MainServerInput;
            _localSettings.BackupServerInput = loginInfo.BackupServerInput;
            _localSettings.User = loginInfo.User;
            _localSettings.IsSmartCardMode = loginInfo.IsSmartCardMode;
            _localSettings.SqlUser = loginInfo.SqlUser;
            _localSettings.SqlDbname = loginInfo.SqlDbname;
            _localSettings.SqlConnectTimeoutInSec = loginInfo.SqlConnectTimeoutInSec;
            // Only inputs that led to a successful login enter the histories.
            if (isLoginOk)
            {
                _localSettings.MainServerList = PutFirst(_localSettings.MainServerList, loginInfo.MainServerInput);
                _localSettings.BackupServerList = PutFirst(_localSettings.BackupServerList, loginInfo.BackupServerInput);
            }
            LocalSettingsDto.Save(_localSettings);
        }

        /// <summary>
        /// Upper limit on each server history that PutFirst enforces.
        /// </summary>
        private const int InputListMaxCount = 10;

        /// <summary>
        /// Moves the value to the front of the history. With [A, B, C] and value B, Remove gives
        /// [A, C] and Insert gives [B, A, C]. A null list becomes an empty one, and a blank value
        /// returns the list unchanged. A value new to a full list of 10 makes 11 entries, and the
        /// oldest is then dropped.
        /// </summary>
        private static System.Collections.Specialized.StringCollection PutFirst(System.Collections.Specialized.StringCollection list, string value)
        {
            list ??= [];
            if (string.IsNullOrWhiteSpace(value))
                return list;
            // Removes the earlier copy, so each value appears only once in the history.
            list.Remove(value);
            list.Insert(0, value);
            // Only the oldest entries at the end are cut, until the count is back to the limit.
            while (list.Count > InputListMaxCount)
                list.RemoveAt(list.Count - 1);
            return list;
        }

        #endregion Local settings

        #region Start

        /// <summary>
        /// The whole start: services, modules, factories, login, main window. A cancelled login
        /// shuts the application down.
        /// </summary>
        public async Task StartAsync(AppLoadingContext loadingContext)
        {
            // Kept so StartAsync can dispose it once the main window is shown.
            AppLoadingContext = loadingContext;
            // Must run before login, because OnLoginSucceeded hands the connection to OikDataApi
            // and to the server service created here.
            Initialize();

            if (!await LoginAsync())
            {
                // InShutdown is set before Shutdown, so code that runs while the application
                // closes sees it as closing.
                InShutdown = true;
                Application.Current.Shutdown();
                return;
            }

            // Starts the services and loads data before the main window exists, so the window is
            // built on a connected, loaded state.
            await OnLoginDoneAsync();

            MainWindow = MakeDocumentByIoC<IMainWindow>();
            await _windowManager.ShowWindowAsync(MainWindow);

            // The flag is set before the queued handlers run, so a handler that calls
            // ExecuteAfterAppLoaded runs at once instead of being added to a list that is about to
            // be cleared.
            _isAppLoaded = true;
            AppLoadingContext.Dispose();
            // Iterates over a snapshot, so a handler that changes the list does not disturb the
            // loop.
            foreach (var handler in _afterAppLoadedHandlers.ToArray())
            {
                handler(this, EventArgs.Empty);
            }
            _afterAppLoadedHandlers.Clear();
        }

        /// <summary>Makes the services and publishes them in the container, then the modules and factories.</summary>
        private void Initialize()
        {
            // Both come from the container the bootstrapper has configured; the window manager is
            // used later for the login dialog and the main window.
            _windowManager = IoC.Get<IWindowManager>();
            EventAggregator = IoC.Get<IEventAggregator>();
            // AutoMapper profiles are scanned in every assembly the composition uses, the same set
            // that RegisterFactoriesFromAttributes scans.
            Mapper = new MapperConfiguration(cfg => cfg.AddMaps(AssemblySource.Instance)).CreateMapper();

            // The server service is created before the event broker because the broker receives
            // it; each service receives this infrastructure.
            ServerServiceInternal = new ServerService(this);
            UserService = new UserService(this);
            DbService = new DbService(this);
            DataContext = new DataContext(this);
            DbFileService = new DbFileService(this);
            MqService = new MqTmService(this);
            TmEventBrokerInternal = new TmEventBroker(this, OikDataApi, ServerServiceInternal);
            SoundService = new SoundService(this);
            WindowModalService = new UiServices.GlobalModalService(_windowManager);
            WorkspaceSingletonManager = new WorkspaceSingletonManager(this);
            LockOverlay = new LockOverlayViewModel(this);
            SidePanelManager = new ShellSidePanelManager(this);
            PopupManager = new PopupManager(this);

            // The registrators are resolved from the container, and their properties are assigned
            // before the modules' steps below and before any document is made.
            var pack1 = IoC.Get<ServicesPack1Registrator>();
            // The as-cast yields null if the workspace singleton manager does not implement
            // IWindowService.
            pack1.WindowService = WorkspaceSingletonManager as IWindowService;
            pack1.ModalService = WindowModalService;
            pack1.ToastService = ToastService;
            pack1.EventAggregator = EventAggregator;
            pack1.ResourceManager = new Tin.Core.Services.ResourceManager();

            var pack2 = IoC.Get<ServicesPack2Registrator>();
            pack2.Infrastructure = this;
            pack2.DbService = DbService;
            // No main connection object is provided; the connection is later reached through
            // OikDataApi and TmCid.
            pack2.MainTmConnection = null;
            pack2.TmsApi = OikDataApi.TmsApi;
            pack2.OikSqlApi = OikSqlApi;
            pack2.OikDataApi = OikDataApi;
            pack2.TmEventBrokerInternal = TmEventBrokerInternal;
            pack2.AppTimers = AppTimers;
            pack2.MqService = MqService;
            pack2.ServerService = ServerServiceInternal;
            pack2.SoundService = SoundService;
            pack2.UserService = UserService;
            pack2.TmTelecontrolService = new TmTelecontrolService(this, OikDataApi);

            // Subclass hook: the services exist and are published, and no module has run yet.
            OnInitialize();

            // ToList keeps one set of module instances, so the same objects receive all three
            // phases.
            var modules = IoC.GetAll<IInitialModule>().ToList();
            foreach (var module in modules)
            {
                // Every module finishes this phase before any module's Initialize runs: its
                // resource dictionaries are merged into the application's resources and its
                // instances are added to IoC. A null collection from a module counts as empty.
                module.PreInitialize();
                foreach (var dictionary in module.GlobalResourceDictionaries ?? [])
                {
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                }
                foreach (var (type, instance) in module.GetInstancesForIoc() ?? [])
                {
                    Bootstrapper.AddToIoc(type, instance);
                }
            }
            // Second phase, run for every module after all the resources and IoC entries from the
            // first phase are in place.
            modules.ForEach(module => module.Initialize());

            // Factories are read from attributes first, the subclass may then change or add
            // factories, and both registries are sorted last, so PostInitialize sees the final
            // order.
            RegisterFactoriesFromAttributes();
            ModifyRegularDocFactories(RegularDocFactoryService);
            ModifyWidgetFactories(WidgetFactoryService);
            RegularDocFactoryService.Sort();
            WidgetFactoryService.Sort();

            // Third phase, run after the factory registries are complete; OnInitialize2 then comes
            // last of all.
            modules.ForEach(module => module.PostInitialize());
            OnInitialize2();
        }

        /// <summary>
        /// Reads the document registration attributes of the composed assemblies' classes:
        /// regular, singleton and split documents into the regular factories (singletons also into
        /// the singleton tabs), widgets into the widget factories.
        /// </summary>
        private void RegisterFactoriesFromAttributes()
        {
            // Reads every type of every composed assembly, so a factory class needs only its
            // attribute to be registered.
            foreach (var type in AssemblySource.Instance.SelectMany(assembly => assembly.GetTypes()))
            {
                // With inherit set to false, only attributes declared on the class itself count,
                // so a subclass does not register its base class's factory again. A class with
                // several attributes registers one factory for each.
                foreach (var attribute in type.GetCustomAttributes<DocumentAttribute>(false))
                {
                    // Attributes whose factory id cannot be made are skipped.
                    if (!attribute.TryGetFactoryId(out var factoryId))
                        continue;
                    // The attribute's DocumentType, when set, replaces the annotated class as the
                    // type resolved from IoC.
                    var iocType = attribute.DocumentType ?? type;
                    // Widgets stop here through continue, so they never join the singleton, split,
                    // side or popup items.
                    if (attribute is WidgetAttribute widget)
                    {
                        WidgetFactoryService.RegisterFactory(factoryId, attribute.FactoryName)
                                            .ShowInLists(widget.IsShowInLists)
                                            .SetGroupId(widget.GroupId)
                                            .SetOrderIx(widget.OrderIx)
                                            .SetGlyph(widget.Glyph)
                                            .SetRoles(attribute.Roles)
                                            .SetConf(conf => ConfigureFactory(conf, attribute, iocType));
                        continue;
                    }
                    var def = RegularDocFactoryService.RegisterFactory(factoryId, attribute.FactoryName)
                                                      .SetRoles(attribute.Roles)
                                                      .SetIsEmptyClass((attribute as RegularDocumentAttribute)?.IsEmptyClass == true)
                                                      .SetConf(conf => ConfigureFactory(conf, attribute, iocType));
                    // The first matching case wins; a plain regular document matches none and is
                    // only registered as a factory.
                    switch (attribute)
                    {
                        case SplitDocumentAttribute split:
                            // Split and singleton items go straight to the workspace singleton
                            // manager, which already exists; side and popup items wait for the
                            // shell.
                            WorkspaceSingletonManager.AddItemForSplit(factoryId.AsString(), def.AsFactory(), split.Side, split.BandWidth, split.LockSeverity);
                            break;
                        case SingletonDocumentAttribute singleton:
                            WorkspaceSingletonManager.AddItem(factoryId.AsString(), def.AsFactory(), singleton.LockSeverity);
                            break;
                        case SideDocumentAttribute side:
                            _sideItems.Add((factoryId.AsString(), def.AsFactory(), side));
                            break;
                        case PopupDocumentAttribute popup:
                            _popupItems.Add((factoryId.AsString(), def, popup));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Documents are created by resolving iocType from IoC; a doc id is set only when the
        /// attribute's DocId converts into a VarKey.
        /// </summary>
        private static void ConfigureFactory<T>(IDocFactoryConf<T> conf, DocumentAttribute attribute, Type iocType) where T : class, IDocumentBase
        {
            conf.SetCreatorByIoC(iocType);
            if (VarKey.TryCreate(attribute.DocId, out var docId))
                conf.SetDocId(docId);
        }

        /// <summary>Shows the login window until the user logs in (true) or cancels (false).</summary>
        private async Task<bool> LoginAsync()
        {
            // During ReLoginAsync, InReLogin is true, so the dialog is told that this is not the
            // first login.
            var login = MakeDocumentByIoC<LoginViewModel>();
            login.IsInitialLogin = !InReLogin;
            // ShowDialogAsync returns a nullable bool; a null result, such as a window closed
            // without a result, counts as a cancel.
            return await _windowManager.ShowDialogAsync(login) == true;
        }

        /// <summary>
        /// Called by the login service once the TM server and the database answered: the data API
        /// takes the connection, the services start, the database-based configuration is read.
        /// </summary>
        internal void OnLoginSucceeded(LoginInfo loginInfo, int tmCid, TmUserInfo userInfo)
        {
            // The login data and the user info are replaced on every login, including a login
            // through ReLoginAsync.
            _loginInfo = loginInfo;
            TmCid = tmCid;
            TmUserInfo = userInfo;
            // The server's features are read again for each connection id, so a login to another
            // server replaces them.
            TmServerFeatures = TmServerFeatures.Read(tmCid);
            // OikDataApi and the server service receive the same connection id and the same
            // factory method, so their SQL connections are built the same way.
            OikDataApi.SetCid(tmCid);
            OikDataApi.SetCreateOikSqlConnection(CreateOikSqlConnection);
            ((ICommonServerService)ServerServiceInternal).SetTmCid(tmCid);
            ((ICommonServerService)ServerServiceInternal).SetCreateOikSqlConnection(CreateOikSqlConnection);
        }

        private async Task OnLoginDoneAsync()
        {
            // Order: the server service, the timers, the data load, the event broker, and then the
            // subclass's database-based configuration, which therefore runs after the data is
            // loaded.
            ServerServiceInternal.EnsureStarted();
            _appTimers.Start();
            await DataContext.LoadData();
            await TmEventBrokerInternal.StartAsync();
            ProceedDbBasedConfiguration();
            // The message bus and the alarm sound start once; a later login keeps them.
            if (!IsLoginAfterDone)
            {
                await MqService.Start();
                await SoundService.Activate();
            }
            // Set even on the first pass, so every later call skips the one-time starts above.
            IsLoginAfterDone = true;
        }

        #endregion Start

        #region Hooks for the application

        /// <summary>
        /// Runs after the services are published and before any module runs.
        /// </summary>
        protected virtual void OnInitialize() { }

        /// <summary>
        /// Runs last in Initialize, after the modules' PostInitialize.
        /// </summary>
        protected virtual void OnInitialize2() { }

        /// <summary>
        /// Runs after the attribute registration and before the sort, so factories added here are
        /// sorted with the rest.
        /// </summary>
        protected virtual void ModifyRegularDocFactories(IDocFactoryService<IDocument> fs) { }

        protected virtual void ModifyWidgetFactories(IDocFactoryService<IWidget> fs) { }

        /// <summary>
        /// Returns no tool factories unless a subclass overrides it.
        /// </summary>
        protected virtual IEnumerable<IDocFactory> GetCanvasWorkspaceToolFactories(Sides side) => [];

        /// <summary>
        /// Null means that the application has no start page.
        /// </summary>
        public virtual IDocument CreateStartPage() => null;

        protected virtual void OnShellLoadedHook1() { }

        /// <summary>
        /// Runs after every login, once the data is loaded and the event broker has started.
        /// </summary>
        protected virtual void ProceedDbBasedConfiguration() { }

        public virtual void ShowDocumentForLiveEventMonitor(string monitorId = null, bool useSingleton = true, IWorkspaceHolder preferredHolder = null) { }

        #endregion Hooks for the application

        #region Shell lifecycle

        public void OnMainWindowCreated(IMainWindow window) => MainWindow = window;

        public void ReConfigureMainWindow(MainWindowSettings settings) => MainWindow?.ReConfigureMainWindow(settings);

        public void OnShellCreated(IShell shell) => Shell = shell;

        /// <summary>The side and popup documents the classes declare become the shell's side and popup items.</summary>
        public void OnShellLoadedBegin(IShell shell)
        {
            // Shell is assigned here as well as in OnShellCreated; the managers are initialized
            // before any item is added to them.
            Shell = shell;
            ((WorkspaceSingletonManager)WorkspaceSingletonManager).Initialize();
            SidePanelManager.Initialize();
            ((PopupManager)PopupManager).Initialize();
            // Each side item keeps the sides, flags and hide behaviour from its attribute, and the
            // factory's name is passed to AddItem.
            foreach (var (itemId, factory, side) in _sideItems)
            {
                shell.SidePanelManager.AddItem(itemId, factory, side.Sides, side.SideItemFlags,
                                               factory.FactoryName, isDisposeDocumentOnHide: side.DisposeOnHide);
            }
            foreach (var (itemId, factory, popup) in _popupItems)
            {
                // The quick tag list and the topology trace show the shell's own documents, which its calls fill.
                IDocument own = itemId == FactoryIds.QuickTmTagList ? ((Shell)shell).QuickTmTagList
                              : itemId == FactoryIds.ModelTopologyTrace ? ((Shell)shell).ModelTopologyTraceDocument : null;
                // SetConf replaces the IoC creator that ConfigureFactory set, so the popup shows
                // the shell's existing instance; every other popup keeps creating its document
                // through IoC.
                if (own != null)
                    factory.SetConf(conf => conf.SetCreator(() => own));
                PopupManager.AddItem(itemId, factory.AsFactory(), popup.SideItemFlags, factory.AsFactory().FactoryName, popup.DisposeOnHide);
            }
            // The subclass hook runs after all the side and popup items have been added.
            OnShellLoadedHook1();
        }

        /// <summary>The environment the user left (bars, tabs, windows), else at least one tab.</summary>
        public async void OnShellLoadedEnd()
        {
            // When the database holds no environment, nothing is loaded and only the check below
            // runs, which ensures that a tab is open.
            DbService.DbReadEnvironmentData(out var xml);
            if (!string.IsNullOrEmpty(xml))
                await LoadEnvironmentCoreAsync(xml, true, true, true);
            Shell.EnsureAtLeastOneTabIsOpen();
        }

        public void OnShellClosing()
        {
            // InShutdown is set first, so code reacting to the services stopping sees that the
            // application is shutting down.
            InShutdown = true;
            TmEventBrokerInternal?.StopAsync();
            ServerServiceInternal?.EnsureStopped();
            _appTimers.Stop();
            // The main window is closed (App.xaml's ShutdownMode is OnExplicitShutdown).
            Application.Current.Shutdown();
        }

        /// <summary>Stores the environment for the next start, then closes the tabs, windows and bars.</summary>
        public void SaveUserDataAndCloseDocuments()
        {
            // Writes the environment under the root element "environment", the form that
            // OnShellLoadedEnd reads back from the database.
            var sb = new System.Text.StringBuilder();
            using (var serializer = new IO.EnvironmentSerializer())
            {
                serializer.SerializeToString(sb, "environment");
            }
            // Stored before the tabs, windows and bars are cleared, so the saved environment is
            // the one the user left.
            DbService.DbUpdateEnvironmentData(sb.ToString());
            Shell.ClearTabItems();
            Shell.ClearWinItems();
            Shell.ClearBars();
        }

        /// <summary>
        /// Before the application has loaded, the handler waits in the queue; afterwards it runs
        /// synchronously on the caller's thread.
        /// </summary>
        public void ExecuteAfterAppLoaded(EventHandler handler)
        {
            if (_isAppLoaded) handler(this, EventArgs.Empty);
            else _afterAppLoadedHandlers.Add(handler);
        }

        public Stopwatch StartWatch()
        {
            // Restart zeroes the shared stopwatch, so the returned watch measures from this call.
            _watch.Restart();
            return _watch;
        }

        public void StopWatch() => _watch.Stop();

        #endregion Shell lifecycle

        #region Connections

        /// <summary>A new (not opened) connection to the OIK database over the data API's SQL settings.</summary>
        public OikSqlConnection CreateOikSqlConnection() => new OikSqlConnection(this, true);

        /// <summary>
        /// Both explicit implementations return a new connection of the same concrete type.
        /// </summary>
        IOikSqlConnection IInfrastructure.CreateOikSqlConnection() => CreateOikSqlConnection();

        ICommonOikSqlConnection ICommonInfrastructure.CreateOikSqlConnection() => CreateOikSqlConnection();

        /// <summary>
        /// Reopens the TM server's SQL redirector and takes its port; false when there is no
        /// connection or the server gives no database login. With force, the pools are cleared so
        /// no connection keeps the old port.
        /// </summary>
        public bool ReOpenSqlRedirector(bool force)
        {
            // Without a connection id there is no server whose redirector could be reopened.
            if (TmCid == 0) return false;
            // With force, the redirector is closed first, so the credentials call below takes the
            // port of a new one.
            if (force) Belbeno.Oik.Tm.Helpers.Tms.CloseSqlRedirector(TmCid);
            var ok = OikSqlApi.UseTmServerCredentials(TmCid, _loginInfo.MainTms);
            // The pools are cleared only when new credentials were taken; a failure leaves the
            // existing pooled connections alone.
            if (ok && force) Npgsql.NpgsqlConnection.ClearAllPools();
            return ok;
        }

        public async Task ReLoginAsync()
        {
            // InReLogin stays true for the whole relogin, so LoginAsync marks the dialog as a
            // repeated login; finally resets it even when a step throws.
            InReLogin = true;
            try
            {
                // The logout event is raised before the server service stops and the connection
                // closes.
                LogoutPhaseOfBeginEvent.Raise(this);
                ServerServiceInternal.EnsureStopped();
                // The old connection is closed and TmCid stays 0 until OnLoginSucceeded sets a new
                // one; a cancelled dialog skips OnLoginDoneAsync and leaves TmCid at 0.
                if (TmCid != 0) Belbeno.Oik.Tm.Helpers.Tms.Disconnect(TmCid);
                TmCid = 0;
                if (await LoginAsync())
                {
                    await OnLoginDoneAsync();
                }
            }
            finally
            {
                InReLogin = false;
            }
        }

        #endregion Connections

        #region Documents

        /// <summary>
        /// Every call resolves from the container, so whether the result is a new object depends on
        /// how the type is registered there.
        /// </summary>
        public T MakeDocumentByIoC<T>() where T : class => IoC.Get<T>();

        /// <summary>
        /// Wraps the non-generic overload; customSetup is adapted with an as-cast, and the result
        /// is null when the document is not a T.
        /// </summary>
        public T MakeDocument<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null, Action<T> customSetup = null) where T : class, IDocument
            => MakeDocument(factoryId, iocType, docId, documentContext, customSetup == null ? null : d => customSetup(d as T)) as T;

        /// <summary>
        /// A document of the regular factory; with no such factory, the IoC type given (or null).
        /// </summary>
        public IDocument MakeDocument(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null)
            => MakeDocument(factoryId, iocType, docId, documentContext, null);

        /// <summary>customSetup runs on the new document before its factory customization.</summary>
        private IDocument MakeDocument(VarKey factoryId, Type iocType, VarKey docId, object documentContext, Action<IDocument> customSetup)
        {
            // A registered factory always wins over iocType; iocType is used only when there is no
            // factory, and a null key leaves the IoC document's DocId unchanged.
            var factory = RegularDocFactoryService.FindFactory(factoryId);
            if (factory != null)
                return factory.MakeDocument(docId, documentContext, false, customSetup);
            if (iocType == null)
                return null;
            var document = (IDocument)IoC.GetInstance(iocType, null);
            if (!VarKey.IsNull(docId)) document.DocId = docId;
            customSetup?.Invoke(document);
            return document;
        }

        public IWidget MakeWidget(VarKey factoryId, VarKey docId = null, object documentContext = null)
            => WidgetFactoryService.FindFactory(factoryId)?.MakeDocument(docId, documentContext);

        /// <summary>
        /// A bar cell comes only from a widget factory, because no fallback type is given.
        /// </summary>
        public ICellDocument MakeCellDocument(VarKey factoryId) => MakeDocumentForRole(DocumentRole.BarItem, factoryId, null, null, null, false, false) as ICellDocument;

        public IOverlayDocument MakeOverlay(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null)
            => MakeDocumentForRole(DocumentRole.Overlay, factoryId, iocType, docId, documentContext, false, false) as IOverlayDocument;

        public ITileDocument MakeTileDocument(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null)
            => MakeDocumentForRole(DocumentRole.Tile, factoryId, iocType, docId, documentContext, false, false) as ITileDocument;

        public T MakeOverlay<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null) where T : class, IOverlayDocument
            => MakeOverlay(factoryId, iocType, docId, documentContext) as T;

        public T MakeTileDocument<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null) where T : class, ITileDocument
            => MakeTileDocument(factoryId, iocType, docId, documentContext) as T;

        /// <summary>
        /// A document for its role: regular documents from the regular factories, widgets (overlay,
        /// bar cell, tile) from the widget factories; with no factory, the contract type from IoC.
        /// </summary>
        public IDocumentBase MakeDocumentForRole(DocumentRole role, VarKey factoryId, Type contractType, VarKey docId, object documentContext, bool waitContent, bool inLoading)
        {
            // Every role other than Regular is looked up among the widget factories.
            IDocFactory factory = role == DocumentRole.Regular
                ? RegularDocFactoryService.FindFactory(factoryId)
                : WidgetFactoryService.FindFactory(factoryId);
            if (factory != null)
                return factory.MakeDocument<IDocumentBase>(docId, documentContext, waitContent, inLoading);
            if (contractType == null)
                return null;
            var document = (IDocumentBase)IoC.GetInstance(contractType, null);
            if (!VarKey.IsNull(docId)) document.DocId = docId;
            return document;
        }

        /// <summary>
        /// A copy of the document: its saved form (as a widget on a canvas, a bar cell, or a
        /// regular document) built again by the document loader.
        /// </summary>
        public IDocumentBase Clone(IDocumentBase document)
        {
            // The order of the cases matters: a document that is both an overlay and a cell counts
            // as an overlay.
            var role = document switch
            {
                IOverlayDocument => DocumentRole.Overlay,
                ICellDocument => DocumentRole.BarItem,
                _ => DocumentRole.Regular,
            };
            // The document is serialized without an XML declaration under the root element "doc"
            // and is then parsed back, so the copy holds only what Serialize writes for that role.
            var sb = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                document.Serialize(writer, role, "doc");
            }
            return IO.DocumentLoader.BuildDocumentFromXElement(System.Xml.Linq.XElement.Parse(sb.ToString()), role);
        }

        /// <summary>
        /// Every workspace type other than Tiles gives a canvas workspace.
        /// </summary>
        public IWorkspace CreateWorkspace(WorkspaceType workspaceType) => workspaceType switch
        {
            WorkspaceType.Tiles => CreateTilesWorkspace(),
            _ => CreateCanvasWorkspace(),
        };

        public ICanvasWorkspace CreateCanvasWorkspace() => new CanvasWs();

        /// <summary>
        /// The explicit interface members return the concrete types; each call creates a new
        /// workspace.
        /// </summary>
        CanvasWs IInfrastructureInternal.CreateCanvasWorkspace() => new CanvasWs();

        private IWorkspace CreateTilesWorkspace() => new TilesWs();

        TilesWs IInfrastructureInternal.CreateTilesWorkspace() => new TilesWs();

        public IWorkspaceHolder CreateWorkspaceHolder(IWorkspace workspace, WorkspaceHolderLockSeverity lockSeverity)
            => new WorkspaceHolder(this, workspace, lockSeverity);

        /// <summary>
        /// A singleton holder differs from a plain one only by the item id it carries.
        /// </summary>
        public IWorkspaceHolder CreateSingletonWorkspaceHolder(string itemId, IWorkspace workspace, WorkspaceHolderLockSeverity lockSeverity)
            => new WorkspaceHolder(this, workspace, lockSeverity, itemId);

        public IGridBar CreateBar(Dock dock) => new GridBar(dock);

        public WidgetExtensionBase CreateWidgetExtension(ILightDocument widget) => new WidgetExtension(widget);

        public void ShowWidgetSettings(IWidget widget, DocumentRole role)
        {
            // Without a shell or without the editor item, nothing is shown.
            var item = Shell?.SidePanelManager.FindItem(WidgetEditorItemId);
            if (item == null)
                return;
            // The panel is shown before its document gets the target; if the document is not an
            // IWidgetEditor, no target is set.
            item.Show();
            (item.GetDocument() as IWidgetEditor)?.SetTarget(widget, role);
        }

        /// <summary>The clicked widget, else the bar item's document, adds its items.</summary>
        public void CollectContextMenu(CollectorContext context)
        {
            // A clicked widget takes precedence over the bar item's document.
            var document = context.Widget as IDocument ?? context.BarItem?.Document as IDocument;
            document?.CollectContextMenu(context);
        }

        #endregion Documents

        #region Workspaces

        /// <summary>Builds the workspace saved as XML into the holder (a new tab when null) and activates it.</summary>
        public Task BuildAndActivateWorkspaceAsync(IWorkspaceHolder holder, Guid workspaceId, string xmlContent, string name, bool isAddNextToActive = false, XLoadOptions loadOptions = XLoadOptions.None)
            => IO.WorkspaceLoader.BuildAndActivateWorkspaceFromXmlStringAsync(holder, xmlContent, name, isAddNextToActive, loadOptions);

        /// <summary>The older form: activates the open workspace with that id.</summary>
        public Task BuildAndActivateWorkspaceAsyncOld(IWorkspaceHolder holder, Guid workspaceId, bool isAddNextToActive)
        {
            // Only finds the open workspace with this id; the holder and isAddNextToActive are not
            // used.
            Shell.FindWorkspace(workspaceId, true);
            return Task.CompletedTask;
        }

        /// <summary>Loads a saved environment (bars, tabs, windows); the loader always takes the bars.</summary>
        public Task LoadEnvironmentCoreAsync(string xml, bool loadBars, bool loadTabs, bool loadWindows)
            => new IO.EnvironmentLoader { IsLoadTabs = loadTabs, IsLoadWins = loadWindows }.LoadFromXmlStringAsync(xml);

        public void ImportEnvironmentFromFile()
        {
            // A cancelled dialog does nothing; a chosen file is loaded with bars, tabs and
            // windows.
            if (!TryGetOpenFileName(".xml", "Окружение (*.xml)|*.xml", null, out var path, "Импорт окружения"))
                return;
            _ = LoadEnvironmentCoreAsync(File.ReadAllText(path), true, true, true);
        }

        public void ExportEnvironmentToFile()
        {
            // Uses the same serializer as SaveUserDataAndCloseDocuments, so an exported file has
            // the form that the import above reads.
            if (!TryGetSaveFileName(".xml", "Окружение (*.xml)|*.xml", "environment.xml", out var path, "Экспорт окружения"))
                return;
            var sb = new System.Text.StringBuilder();
            using (var serializer = new IO.EnvironmentSerializer())
            {
                serializer.SerializeToString(sb, "environment");
            }
            File.WriteAllText(path, sb.ToString());
        }

        #endregion Workspaces

        #region Files

        public bool TryGetSaveFileName(string defaultExt, string filter, string fileName, out string path, string title = null)
        {
            // Null fileName and title become empty strings for the dialog.
            var dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = defaultExt, Filter = filter, FileName = fileName ?? "", Title = title ?? "" };
            var ok = dialog.ShowDialog() == true;
            // path is null whenever the dialog was not confirmed.
            path = ok ? dialog.FileName : null;
            return ok;
        }

        public bool TryGetOpenFileName(string defaultExt, string filter, string fileName, out string path, string title = null)
        {
            // Same pattern as TryGetSaveFileName, with the open dialog.
            var dialog = new Microsoft.Win32.OpenFileDialog { DefaultExt = defaultExt, Filter = filter, FileName = fileName ?? "", Title = title ?? "" };
            var ok = dialog.ShowDialog() == true;
            path = ok ? dialog.FileName : null;
            return ok;
        }

        #endregion Files

        #region Window geometry

        /// <summary>The main window's DPI, its scale, and the virtual screen in WPF units (set when the main window loads).</summary>
        public double Dpi { get; set; } = 96;
        /// <summary>
        /// 1 is the scale at the default 96 DPI.
        /// </summary>
        public double DpiRatio { get; set; } = 1;
        /// <summary>
        /// Starts as the virtual screen spanning all monitors; SystemParameters gives these values
        /// in WPF units.
        /// </summary>
        public Rect WpfVirtualScreen { get; set; } = new(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                                                          SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

        /// <summary>A window there is sized and at least partly on the virtual screen.</summary>
        public bool IsValidWindowPosition(WorkspacePreferences preferences)
            => preferences.Width > 0 && preferences.Height > 0
               && WpfVirtualScreen.IntersectsWith(new Rect(preferences.Left, preferences.Top, preferences.Width, preferences.Height));

        /// <summary>Moves and shrinks the window into the virtual screen.</summary>
        public void CoerceWindowPosition(WorkspacePreferences preferences)
        {
            // Width and height are limited first, which keeps each Clamp's maximum at or above its
            // minimum. Example with a 1920 × 1080 screen at 0,0: Left 1800 and Width 400 give Left
            // 1520. Width 2500 becomes 1920, and Left is then clamped to 0.
            var screen = WpfVirtualScreen;
            preferences.Width = Math.Min(preferences.Width, screen.Width);
            preferences.Height = Math.Min(preferences.Height, screen.Height);
            preferences.Left = Math.Clamp(preferences.Left, screen.Left, screen.Right - preferences.Width);
            preferences.Top = Math.Clamp(preferences.Top, screen.Top, screen.Bottom - preferences.Height);
        }

        #endregion Window geometry

        #region Hot keys

        /// <summary>
        /// The hot key a key press means in a window: the keys of the workspace's document and of
        /// the workspace, those that fit the window and the design mode; its command gets the
        /// context's parameter.
        /// </summary>
        public HotKeyPresentation ResolveHotKey(HotKeysCollectorContext context, System.Windows.Input.KeyEventArgs e)
        {
            // The bed document's keys are added first and the workspace's keys only when they are
            // not already present, so the bed wins on duplicates.
            var workspace = context.WorkspaceHolder?.Workspace;
            if (workspace is ICanvasWorkspace { Bed: IDocument bed })
                context.AddResultItems(bed.CollectHotKeys());
            if (workspace is IDocument workspaceDocument)
                context.AddResultItemsIfNotExists(workspaceDocument.CollectHotKeys());
            // The first key that fits the context and matches the press is taken; the result is
            // null when no key matches or nothing was collected.
            var hotKey = context.ResultItems?.FirstOrDefault(it => it.IsConform(context) && it.IsMatch(e));
            hotKey?.UpdateCommandParameterForContext(context);
            return hotKey;
        }

        public void ExecuteHotKeyCommand(HotKeyPresentation hotKey)
        {
            // A null command, or one that cannot execute, is skipped.
            if (hotKey.Command?.CanExecute(hotKey.CommandParameter) == true)
                hotKey.Command.Execute(hotKey.CommandParameter);
        }

        #endregion Hot keys

        #region Folders

        /// <summary>This machine's folder of the client (beside its local settings).</summary>
        public string CommonDirPath => LocalSettingsDto.GetDirPath();

        /// <summary>The folder of the TM server connected to.</summary>
        public string ConnectionDependDirPath => EnsureDir(Path.Combine(CommonDirPath, ToDirName(LoginInfo.TmsConnectionString)));

        /// <summary>The folder of the logged-in user on that server.</summary>
        public string UserDirPath => EnsureDir(Path.Combine(ConnectionDependDirPath, ToDirName(LoginInfo.User)));

        /// <summary>
        /// Each call creates the folder chain common, connection, user and subfolder if any part of
        /// it is missing.
        /// </summary>
        public string EnsureReportsPath() => EnsureDir(Path.Combine(UserDirPath, "Reports"));

        public string EnsureDocumentsPath() => EnsureDir(Path.Combine(UserDirPath, "Documents"));

        public string EnsureOscillogramsPath() => EnsureDir(Path.Combine(UserDirPath, "Oscillograms"));

        private static string EnsureDir(string path)
        {
            // CreateDirectory does nothing when the folder already exists, so these paths can be
            // read repeatedly.
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Characters not allowed in file names become '_', for example "a/b" becomes "a_b"; a null
        /// or empty name becomes "_".
        /// </summary>
        private static string ToDirName(string name)
            => string.IsNullOrEmpty(name) ? "_" : string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        #endregion Folders

        #region UI lock

        /// <summary>Locks the workplace: the lock overlay covers the windows until the password is given again.</summary>
        public Task LockUi()
        {
            // The setter is a plain auto-property, so the change is announced explicitly for
            // bindings such as the lock overlay.
            IsUiLocked = true;
            NotifyOfPropertyChange(nameof(IsUiLocked));
            return Task.CompletedTask;
        }

        public void UnlockUi()
        {
            IsUiLocked = false;
            NotifyOfPropertyChange(nameof(IsUiLocked));
        }

        /// <summary>Dialogs go to modal windows only: before the shell is up, or while a modal window is open.</summary>
        public bool IsModalMode => Shell == null || ((UiServices.GlobalModalService)WindowModalService).DialogCount > 0;

        /// <summary>No external scheme editor runs; otherwise the user is told (when asked) and the answer is no.</summary>
        public bool IsSafeToCloseApplication(bool showBusyJobs)
        {
            if (ModusEditor.IsSafeToCloseApplication)
                return true;
            if (showBusyJobs)
                WindowModalService.Alert("Закройте запущенные редакторы схем");
            return false;
        }

        /// <summary>
        /// Logs out to the login window when nothing runs that would be lost; without a normal
        /// database link the user confirms leaving unsaved data.
        /// </summary>
        public async Task<bool> TryLogoutAsync()
        {
            if (!IsSafeToCloseApplication(true))
                return false;
            // Confirmation is asked for only when the SQL link is not Normal; declining returns
            // false with nothing stopped.
            var sqlState = ServerService.SqlConnectionState;
            if (sqlState != SqlConnectionState.Normal && !WindowModalService.Confirm(new ConfirmDialogOptions
                {
                    Title = "Выход из системы",
                    Content = "Подтвердите выход из системы без сохранения данных" + Environment.NewLine + sqlState.ToText(),
                    OkButtonContent = "Выйти из системы",
                }))
                return false;
            // Returns true even when the user cancels the new login dialog, since the logout
            // itself has happened.
            await ReLoginAsync();
            return true;
        }

        #endregion UI lock
    }
}

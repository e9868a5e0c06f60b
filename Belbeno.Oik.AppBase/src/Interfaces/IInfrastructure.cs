/*
 * Joins every part of the infrastructure contract into the one interface that documents, widgets
 * and modules receive. Its members are grouped into services, login and application state, events,
 * document and workspace creation, and file dialogs. Because it extends INotifyPropertyChanged,
 * views can bind to its properties.
 */
using System.ComponentModel;
using System.Diagnostics;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils.Services;
using Caliburn.Micro;
using XLoadOptions = System.Xml.Linq.LoadOptions;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// The desktop client's infrastructure as documents, widgets and modules see it: the services,
    /// the shell, the document factories, the login and the data (InfrastructureNs/Infrastructure).
    /// </summary>
    public partial interface IInfrastructure : ICommonInfrastructure, INotifyPropertyChanged
    {
        // services
        IShell Shell { get; }
        IGlobalModalService WindowModalService { get; }
        IToastService ToastService { get; }
        IUserService UserService { get; }
        IServerService ServerService { get; }
        IMqService MqService { get; }
        IDbFileService DbFileService { get; }
        ITmEventBroker TmEventBroker { get; }
        IEventAggregator EventAggregator { get; }
        IAppTimers AppTimers { get; }
        IMapper Mapper { get; }
        IDocFactoryService<IDocument> RegularDocFactoryService { get; }

        // login and the application
        ILoginInfo LoginInfo { get; }
        int TmCid { get; }
        AppLoadingContext AppLoadingContext { get; }
        AppStage AppStage { get; }
        Version AppBuildVersion { get; }
        DateTime AppBuildDateTime { get; }
        bool IsConnected { get; }
        bool IsLoginAfterDone { get; }
        bool InShutdown { get; }
        bool InReLogin { get; }
        bool IsUiLocked { get; }
        bool IsModalMode { get; }
        /// <summary>
        /// LockUi is asynchronous and UnlockUi synchronous, so a caller awaits the lock but
        /// releases it directly.
        /// </summary>
        Task LockUi();
        void UnlockUi();
        Task<bool> TryLogoutAsync();
        void UpdateLocalSettings(DataPresentation.SettingsTheme themeId);
        bool IsUiFreezed { get; }
        bool InEditUiProfiles { get; set; }
        bool NeedCheckUiProfile { get; set; }
        Task ReLoginAsync();
        bool ReOpenSqlRedirector(bool force);
        /// <summary>
        /// The new modifier hides the CreateOikSqlConnection inherited from ICommonInfrastructure,
        /// so calls made through IInfrastructure reach this IOikSqlConnection-typed member.
        /// </summary>
        new IOikSqlConnection CreateOikSqlConnection();
        void ExecuteAfterAppLoaded(EventHandler handler);
        /// <summary>
        /// StartWatch returns a Stopwatch while StopWatch takes no argument, so stopping relies on
        /// state the infrastructure keeps between the two calls.
        /// </summary>
        Stopwatch StartWatch();
        void StopWatch();

        // events
        EventHandlerCollection<EnumBarModifyingType, IGridBar> BarModifiedEvent { get; }
        EventHandlerCollection ModelTopologyTracesChanged { get; }

        // documents and workspaces
        T MakeDocument<T>(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null, Action<T> customSetup = null) where T : class, IDocument;
        /// <summary>
        /// The untyped form of the generic MakeDocument above, without customSetup; factoryId picks
        /// the document's factory, and iocType, docId and documentContext may be left null.
        /// </summary>
        IDocument MakeDocument(VarKey factoryId, Type iocType = null, VarKey docId = null, object documentContext = null);
        T MakeDocumentByIoC<T>() where T : class;
        ICellDocument MakeCellDocument(VarKey factoryId);
        IDocumentBase Clone(IDocumentBase document);
        IWorkspace CreateWorkspace(WorkspaceType workspaceType);
        ICanvasWorkspace CreateCanvasWorkspace();
        IWorkspaceHolder CreateWorkspaceHolder(IWorkspace workspace, WorkspaceHolderLockSeverity lockSeverity);
        /// <summary>
        /// Takes an itemId in addition to what CreateWorkspaceHolder takes; holders report
        /// IsSingleton and SingletonItemId.
        /// </summary>
        IWorkspaceHolder CreateSingletonWorkspaceHolder(string itemId, IWorkspace workspace, WorkspaceHolderLockSeverity lockSeverity);
        /// <summary>
        /// loadOptions is System.Xml.Linq.LoadOptions under the alias XLoadOptions and defaults to
        /// None; it applies when xmlContent is parsed as XML.
        /// </summary>
        Task BuildAndActivateWorkspaceAsync(IWorkspaceHolder holder, Guid workspaceId, string xmlContent, string name, bool isAddNextToActive = false, XLoadOptions loadOptions = XLoadOptions.None);
        Task BuildAndActivateWorkspaceAsyncOld(IWorkspaceHolder holder, Guid workspaceId, bool isAddNextToActive);
        /// <summary>
        /// The three flags choose which parts of the environment XML are loaded: bars, tabs and
        /// windows.
        /// </summary>
        Task LoadEnvironmentCoreAsync(string xml, bool loadBars, bool loadTabs, bool loadWindows);
        void ImportEnvironmentFromFile();
        void ExportEnvironmentToFile();
        void CollectContextMenu(CollectorContext context);
        void ShowWidgetSettings(IWidget widget, DocumentRole role);

        // files
        bool TryGetSaveFileName(string defaultExt, string filter, string fileName, out string path, string title = null);
        /// <summary>
        /// Both file helpers follow the Try pattern: a bool result, with the chosen path in path;
        /// defaultExt, filter, fileName and title go to the dialog.
        /// </summary>
        bool TryGetOpenFileName(string defaultExt, string filter, string fileName, out string path, string title = null);
    }

    /// <summary>What changed on a widget bar.</summary>
    public enum EnumBarModifyingType { BarContent, DesignItemChanged }
}

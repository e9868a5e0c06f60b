/*
 * Acts as the main screen of a WPF Caliburn.Micro application. It owns a tab container, a
 * container for extra windows and a SplitManager. It tracks which tab holder is current and
 * re-raises changes of that holder's workspace as its own events. It also keeps up to four docked
 * grid bars with a shared design mode and a weakly held design selection. It routes requests to
 * show documents, schemes, charts, reports and event archives into tabs, windows, the split or
 * singleton services, often after asking the database service for a document type or record.
 * Set-up happens in two stages: MEF fills `_infr` and triggers OnImportsSatisfied, which builds
 * bars and side documents, and later OnViewLoaded binds the IShellView and brackets the view hook
 * with infrastructure callbacks. Tabs closed for good are serialized into a history of at most ten
 * entries so they can be reopened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.SideDocuments.ModelTopologyTrace;
using AppBaseNs.Ui.SideDocuments.QuickTmTagList;
using AppBaseNs.UiBlocks.Shell;
using AppBaseNs.UiBlocks.ShellSplit;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Serilog.Events;
using Tin.Core.Commands;
using ICommand = System.Windows.Input.ICommand;

namespace AppBaseNs.ShellServices;

/// <summary>
/// The constructor can build the containers, commands and split manager before MEF injects `_infr`.
/// Members that forward to `_infr` (SidePanelManager, PopupManager, bar creation, document
/// creation) only work once imports have been satisfied.
/// </summary>
internal class Shell : SyncScreen, IShell, IShellInternal, IPartImportsSatisfiedNotification
{
    /// <summary>
    /// Holds the workspace holders shown as tabs; its Items collection is exposed as TabItems and
    /// is the list that tab indices in this class refer to.
    /// </summary>
    private readonly ShellTabContainer _tabContainer;
    /// <summary>
    /// Holds the workspace holders shown in extra windows; ExistsExtraWindows counts its items to
    /// decide when the main window is brought to the front.
    /// </summary>
    private readonly ShellWinContainer _winContainer;
    /// <summary>
    /// Set only in OnViewLoaded, so it is null before the view loads; most callers use
    /// null-conditional access for that reason.
    /// </summary>
    private          IShellView        _shellView;

    /// <summary>
    /// The holder treated as the current tab. It is changed only through
    /// SetCurrentTabWorkspaceHolder, which also moves the WorkspaceChangedEvent subscription to the
    /// new holder.
    /// </summary>
    private IWorkspaceHolder _currentTabWorkspaceHolder;
    /// <summary>
    /// Cached workspace of the current tab holder, kept in step by OnCurrentTabWorkspaceChanged;
    /// the Back and Forward commands read it.
    /// </summary>
    private IWorkspace       _currentTabWorkspace;

    /// <summary>
    /// Injected by MEF after construction; OnImportsSatisfied is the first point at which it can be
    /// used.
    /// </summary>
    [Import]
    private IInfrastructureInternal _infr;

    /// <summary>
    /// Re-entrancy guard for SetCurrentTabWorkspaceHolder. Activating an item in the tab container
    /// can lead back into that setter, and the flag makes the nested call return at once. Being
    /// static, it is shared by all Shell instances.
    /// </summary>
    private static bool _guardSetCurrentTab;

    /// <summary>
    /// Newest entry is at index 0. Each entry pairs the tab's index at closing time with the holder
    /// serialized to XML. PushClosedTab trims the list back to ten entries.
    /// </summary>
    private readonly List<(int index, string xml)> _historyOfClosedTabs = new List<(int index, string xml)>(10);

    /// <summary>
    /// Raised for holders removed for real, not for those moved between containers by a gentle
    /// removal.
    /// </summary>
    public EventHandlerCollection<IWorkspaceHolder, object> WorkspaceHolderRemovedEvent { get; }
    /// <summary>
    /// Raised with the new holder, after the property notification, whenever the current tab holder
    /// changes.
    /// </summary>
    public EventHandlerCollection<IWorkspaceHolder, object> CurrentTabChangedEvent { get; }
    /// <summary>
    /// Raised by the CurrentTabWorkspace setter only when the cached workspace actually changes,
    /// whether the cause is a tab switch or a workspace swap inside the same holder.
    /// </summary>
    public EventHandlerCollection<IWorkspace, object>       CurrentTabWorkspaceChangedEvent { get; }

    //------------

    public SplitManager SplitManager { get; }

    /// <summary>
    /// Forwards to the injected infrastructure, so it throws a NullReferenceException if read
    /// before imports are satisfied.
    /// </summary>
    public ISidePanelManager SidePanelManager => _infr.SidePanelManager;
    public IPopupManager PopupManager => _infr.PopupManager;
    public IWorkspaceSingletonManager WorkspaceSingletonManager => _infr.WorkspaceSingletonManager;
    /// <summary>
    /// Live collection of the tab container; adding to it directly does not activate the holder.
    /// </summary>
    public IObservableCollection<IWorkspaceHolder> TabItems => _tabContainer.Items;
    public IObservableCollection<IWorkspaceHolder> WinItems => _winContainer.Items;

    public IInfrastructure         Infr      => _infr;
    internal IInfrastructureInternal InfrInternal => _infr;

    public IButton MainMenuButton { get; set; }
    public IButton PageBookmarkListButton { get; set; }
    public object  QuickMenuButton { get; set; }
    public object  QuickMenuContent { get; set; }

    public IButton      AddTabButton { get; set; }
    public ICommand     AddTabCommand { get; private set; }
    public ICommand     BackCommand { get; }
    public ICommand     ForwardCommand { get; }
    public ICommand     CloseSplitCommand { get; }
    public ICommand     RotateSplitCommand { get; }
    public ICommand     FlipSplitCommand { get; }

    private bool _isFullScreen;

    /// <summary>
    /// Raises PropertyChanged only when the value really changes, so bindings are not refreshed for
    /// repeated assignments.
    /// </summary>
    public bool IsFullScreen
    {
        get { return _isFullScreen; }
        set
        {
            if (value == _isFullScreen) {
                return;
            }

            _isFullScreen = value;
            NotifyOfPropertyChange(nameof(IsFullScreen));
        }
    }

    /// <summary>
    /// Events are created first so that nothing constructed later can subscribe to a null
    /// collection. The two containers must exist before Activate at the end, because activation
    /// runs OnActivate, which activates both of them.
    /// </summary>
    public Shell()
    {
        WorkspaceHolderRemovedEvent     = new EventHandlerCollection<IWorkspaceHolder, object>();
        CurrentTabChangedEvent          = new EventHandlerCollection<IWorkspaceHolder, object>();
        CurrentTabWorkspaceChangedEvent = new EventHandlerCollection<IWorkspace, object>();

        SplitManager = new SplitManager(this);

        _tabContainer = new ShellTabContainer(this);
        _winContainer = new ShellWinContainer(this);

        // Opens a fresh start page in a new tab; the parameter is ignored.
        AddTabCommand = new RelayCommand(_ => AddTabStartPage());
        // Back and Forward act only when the current tab shows a canvas workspace; for any other
        // workspace, or none, the can-execute check returns false and the action returns without
        // doing anything.
        BackCommand = new RelayCommand(async p => {
            if (_currentTabWorkspace is not ICanvasWorkspace cw) {
                return;
            }
            await cw.GoBack();
            // Navigation changes what CanGoBack and CanGoForward return, but WPF does not know
            // that. Asking it to requery makes the toolbar buttons refresh their enabled state.
            CommandManager.InvalidateRequerySuggested();
        }, p => {
            if (_currentTabWorkspace is not ICanvasWorkspace cw) {
                return false;
            }
            return cw.CanGoBack();
        });
        // Mirror of the Back command built on GoForward and CanGoForward.
        ForwardCommand = new RelayCommand(async p => {
            if (_currentTabWorkspace is not ICanvasWorkspace cw) {
                return;
            }
            await cw.GoForward();
            CommandManager.InvalidateRequerySuggested();
        }, p => {
            if (_currentTabWorkspace is not ICanvasWorkspace cw) {
                return false;
            }
            return cw.CanGoForward();
        });
        // The three split commands delegate to SplitManager without a can-execute predicate, so
        // they always report executable.
        CloseSplitCommand = new RelayCommand(p => SplitManager.Close());
        RotateSplitCommand = new RelayCommand(p => SplitManager.Rotate());
        FlipSplitCommand = new RelayCommand(p => SplitManager.Flip());

        // Runs the Caliburn activation sequence at once, which activates both containers through
        // OnActivate.
        Activate();
    }

    #region Import, Create and Lifetimes

    /// <summary>
    /// Creates the bars, the quick tag list and the topology trace document, then calls the
    /// OnCreated hook, and only then tells the infrastructure the shell exists. Subclass code in
    /// OnCreated and infrastructure handlers can therefore rely on those parts already being
    /// present. The timing log lines are written only when the bootstrapper has a stopwatch. An
    /// exception in any step ends the sequence at that point and is not passed on.
    /// </summary>
    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        try {
            var watch = _infr.AppLoadingContext.Bootstrapper.Watch;
            if (watch != null) {
                JoLog.Write(LogEventLevel.Information, 10, 20, () => $"From Start = {watch.ElapsedMilliseconds} ms, Shell: OnImportsSatisfied BEG");
            }

            CreateInitialBars();
            CreateQuickTmTagList();
            CreateModelTopologyTrace();

            OnCreated();

            _infr.OnShellCreated(this);

            if (watch != null) {
                JoLog.Write(LogEventLevel.Information, 10, 20, () => $"From Start = {watch.ElapsedMilliseconds} ms, Shell: OnImportsSatisfied END");
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Extension point for subclasses. It runs after the initial bars and side documents are
    /// created but before the infrastructure's OnShellCreated.
    /// </summary>
    protected virtual void OnCreated()
    {
    }

    #endregion

    #region G: Overrides

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    /// <summary>
    /// Activates the child containers before the base class so that their items are active by the
    /// time the shell reports itself active.
    /// </summary>
    protected override void OnActivate()
    {
        _tabContainer.Activate();
        _winContainer.Activate();
        base.OnActivate();
    }

    /// <summary>
    /// The infrastructure is told the shell is closing before anything is torn down. Then each bar
    /// is closed; null-conditional calls cover bars that were never created, such as the right bar
    /// before UpdateBar made one. The containers are deactivated last.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
        _infr.OnShellClosing();

        _topBar?.Close();
        _bottomBar?.Close();
        _leftBar?.Close();
        _rightBar?.Close();

        _tabContainer.Deactivate(close);
        _winContainer.Deactivate(close);
        base.OnDeactivate(close);
    }

    /// <summary>
    /// Turns off Caliburn naming conventions for the shell view; bindings in that view must be
    /// declared explicitly. The base implementation is not called.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        if (view is DependencyObject ob) {
            View.SetApplyConventions(ob, false);
        }
    }

    /// <summary>
    /// The view must implement IShellView; any other view makes ThrowIfNull raise
    /// ArgumentNullException before any infrastructure callback runs. The view hook runs between
    /// OnShellLoadedBegin and OnShellLoadedEnd, so infrastructure code can prepare for the hook and
    /// finish up after it.
    /// </summary>
    protected override void OnViewLoaded(object view = default)
    {
        var watch = _infr.AppLoadingContext.Bootstrapper.Watch;
        if (watch != null) {
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"From Start = {watch.ElapsedMilliseconds} ms, Shell: OnViewLoaded BEG");
        }

        _shellView = view as IShellView;
        ArgumentNullException.ThrowIfNull(_shellView, nameof(IShellView));

        _infr.OnShellLoadedBegin(this);
        _shellView.OnModelLoadedHook1(this);
        _infr.OnShellLoadedEnd();

        if (watch != null) {
            JoLog.Write(LogEventLevel.Information, 10, 20, () => $"From Start = {watch.ElapsedMilliseconds} ms, Shell: OnViewLoaded END");
        }
    }

    /// <summary>
    /// Caliburn expects the answer through the callback. The async check is started and not
    /// awaited, so the callback fires whenever both containers have answered.
    /// </summary>
    public override void CanClose(Action<bool> callback)
    {
        _ = CanCloseContainersAsync(callback);
    }

    /// <summary>
    /// Runs Caliburn's DefaultCloseStrategy over both containers as guards, with closing of
    /// conducted items disabled. Only the combined CloseCanOccur result reaches the callback, so
    /// one refusing container blocks the whole shell from closing.
    /// </summary>
    private async Task CanCloseContainersAsync(Action<bool> callback)
        => callback((await new DefaultCloseStrategy<IGuardClose>(false).ExecuteAsync(new IGuardClose[] { _tabContainer, _winContainer })).CloseCanOccur);

    /// <summary>
    /// Wraps the tab container as a guard-close result, for use in Caliburn coroutines.
    /// </summary>
    protected IResult GetCanCloseResultOfTabs()
    {
        return new GuardCloseResult {
            Guard = _tabContainer,
        };
    }

    protected IResult GetCanCloseResultOfWins()
    {
        return new GuardCloseResult {
            Guard = _winContainer,
        };
    }

    /// <summary>
    /// Both outputs are null until the view has loaded.
    /// </summary>
    public void GetViewParts(out Grid topGrid, out Grid tabGrid)
    {
        topGrid = _shellView?.TopGrid;
        tabGrid = _shellView?.TabGrid;
    }

    #endregion

    #region QuickTmTagList

    /// <summary>
    /// Created in OnImportsSatisfied; AddToQuickTmTagList and ClearQuickTmTagList depend on that
    /// having happened.
    /// </summary>
    public QuickTmTagListDocumentViewModel QuickTmTagList { get; private set; }

    private void CreateQuickTmTagList()
    {
        QuickTmTagList = new QuickTmTagListDocumentViewModel(_infr);
    }

    public async Task AddToQuickTmTagList(TmAddr tmAddr)
    {
        await QuickTmTagList.AddTag(tmAddr);
    }

    public void ClearQuickTmTagList()
    {
        QuickTmTagList.ClearList();
    }

    #endregion

    #region ModelTopologyTrace

    public ModelTopologyTraceDocumentViewModel ModelTopologyTraceDocument { get; private set; }

    /// <summary>
    /// Returns a new list each time, so callers may change it freely. Before the trace document
    /// exists, the result is an empty list rather than null.
    /// </summary>
    public List<CimEquipmentTrace> ModelTopologyTraces => ModelTopologyTraceDocument?.Traces.ToList() ?? new List<CimEquipmentTrace>();

    private void CreateModelTopologyTrace()
    {
        ModelTopologyTraceDocument = new ModelTopologyTraceDocumentViewModel(_infr);
    }

    public async Task OpenModelTopologyTrace(TmTopologyTraceType type, List<CimEquipmentTrace> traces)
    {
        await ModelTopologyTraceDocument.SetTrace(type, traces);
    }

    public void ClearModelTopologyTrace()
    {
        ModelTopologyTraceDocument.ClearTrace();
    }

    #endregion

    #region Bars

    /// <summary>
    /// Each dock side has at most one bar. A null field means that side has no bar yet, and
    /// UpdateBar creates it on demand.
    /// </summary>
    private IGridBar _topBar;
    private IGridBar _bottomBar;
    private IGridBar _leftBar;
    private IGridBar _rightBar;
    /// <summary>
    /// Snapshot array of the non-null bars, rebuilt by RefreshBarList whenever a bar is created;
    /// loops over all bars iterate this array.
    /// </summary>
    private IGridBar[] _bars;

    public IGridBar TopBar => _topBar;
    public IGridBar BottomBar => _bottomBar;
    public IGridBar LeftBar => _leftBar;
    public IGridBar RightBar => _rightBar;
    public IGridBar[] Bars => _bars;

    /// <summary>
    /// Lazy iterator that yields nothing before the bars exist. Otherwise it yields, in the order
    /// of `_bars`, each bar that currently holds at least one item.
    /// </summary>
    public IEnumerable<IGridBar> GetNonEmptyBars()
    {
        if (_bars == null) {
            yield break;
        }

        foreach (var bar in _bars) {
            if (bar.Items.Count > 0) {
                yield return bar;
            }
        }
    }

    /// <summary>
    /// Removes items from every bar in the snapshot without closing the bars themselves; the false
    /// argument is passed through to RemoveItems.
    /// </summary>
    public void ClearBars()
    {
        foreach (var bar in _bars) {
            bar.RemoveItems(false);
        }
    }

    /// <summary>
    /// The top bar always exists after start-up. The left and bottom bars are created here only
    /// when the debug flag is set, and the right bar only later through UpdateBar. RefreshBarList
    /// must run after creation so that `_bars` includes the new bars.
    /// </summary>
    private void CreateInitialBars()
    {
        // Дефолт:
        _topBar = CreateBar(Dock.Top);

        if (DebugUtils.IsJohnDebug) {
            _leftBar = CreateBar(Dock.Left);
            _bottomBar = CreateBar(Dock.Bottom);
        }

        RefreshBarList();
    }

    /// <summary>
    /// Dry run of UpdateBar: nothing is resized; the method only reports how many items would be
    /// dropped. A negative width is clamped to 0, and a disabled bar counts as width 0. For
    /// example, a disabled left bar with width 5 is tested at width 0. A side without a bar reports
    /// 0.
    /// </summary>
    public void TestUpdateBar(Dock dock, bool enabled, int widthInCells, out int itemCountWillBeRemoved)
    {
        itemCountWillBeRemoved = 0;

        if (widthInCells < 0) {
            widthInCells = 0;
        }

        if (!enabled) {
            widthInCells = 0;
        }

        switch (dock)
        {
            case Dock.Left: TestUpdateBar(_leftBar, widthInCells, out itemCountWillBeRemoved); break;
            case Dock.Top: TestUpdateBar(_topBar, widthInCells, out itemCountWillBeRemoved); break;
            case Dock.Right: TestUpdateBar(_rightBar, widthInCells, out itemCountWillBeRemoved); break;
            case Dock.Bottom: TestUpdateBar(_bottomBar, widthInCells, out itemCountWillBeRemoved); break;
        }
    }

    /// <summary>
    /// Returns 0 for a side that has no bar; otherwise the bar computes the count for the given
    /// width.
    /// </summary>
    private void TestUpdateBar(IGridBar bar, int widthInCells, out int itemCountWillBeRemoved)
    {
        itemCountWillBeRemoved = 0;
        if (bar == null) {
            return;
        }

        bar.TestApplyDimensions(widthInCells, out itemCountWillBeRemoved);
    }

    /// <summary>
    /// A disabled bar is applied with width 0, which resizes an existing bar rather than removing
    /// it. Docks other than the four sides are ignored.
    /// </summary>
    public void UpdateBar(Dock dock, bool enabled, int widthInCells)
    {
        if (!enabled) {
            widthInCells = 0;
        }

        switch (dock)
        {
            // The property name goes along with the field reference so that the inner method can
            // raise PropertyChanged for the right side when it has to create the bar.
            case Dock.Left: UpdateBar(ref _leftBar, dock, nameof(LeftBar), widthInCells); break;
            case Dock.Top: UpdateBar(ref _topBar, dock, nameof(TopBar), widthInCells); break;
            case Dock.Right: UpdateBar(ref _rightBar, dock, nameof(RightBar), widthInCells); break;
            case Dock.Bottom: UpdateBar(ref _bottomBar, dock, nameof(BottomBar), widthInCells); break;
        }
    }

    /// <summary>
    /// Copies a template's content onto the bar of the same dock, creating that bar if needed; a
    /// null template does nothing.
    /// </summary>
    public void UpdateBar(IGridBar templateBar)
    {
        if (templateBar == null) {
            return;
        }

        var dock = templateBar.Dock;
        switch (dock)
        {
            case Dock.Left: UpdateBar(ref _leftBar, dock, nameof(LeftBar), templateBar); break;
            case Dock.Top: UpdateBar(ref _topBar, dock, nameof(TopBar), templateBar); break;
            case Dock.Right: UpdateBar(ref _rightBar, dock, nameof(RightBar), templateBar); break;
            case Dock.Bottom: UpdateBar(ref _bottomBar, dock, nameof(BottomBar), templateBar); break;
        }
    }

    /// <summary>
    /// Clamps negative widths to 0. A missing bar is not created just to hold zero width. Example:
    /// right bar null, width 0 leads to an immediate return. Right bar null, width 3 creates the
    /// bar, rebuilds `_bars`, applies width 3 and notifies RightBar so the view binds the new
    /// instance. An existing bar only gets ApplyDimensions, without notification, since the
    /// property still returns the same object.
    /// </summary>
    private void UpdateBar(ref IGridBar bar, Dock dock, string propertyName, int widthInCells)
    {
        if (widthInCells < 0) {
            widthInCells = 0;
        }

        bool needToNotify = false;

        if (bar == null) {
            if (widthInCells == 0) {
                return;
            }

            needToNotify = true;
            bar = CreateBar(dock);
            RefreshBarList();
        }

        bar.ApplyDimensions(widthInCells);

        if (!needToNotify) {
            return;
        }

        NotifyOfPropertyChange(propertyName);
    }

    /// <summary>
    /// Unlike the width variant, this one creates a missing bar in every case, since a template
    /// always brings content. The notification again fires only when a new bar instance appeared.
    /// </summary>
    private void UpdateBar(ref IGridBar bar, Dock dock, string propertyName, IGridBar templateBar)
    {
        bool needToNotify = false;

        if (bar == null) {
            needToNotify = true;
            bar = CreateBar(dock);
            RefreshBarList();
        }

        bar.ApplyNewContent(templateBar);

        if (!needToNotify) {
            return;
        }

        NotifyOfPropertyChange(propertyName);
    }

    /// <summary>
    /// The order is fixed as top, bottom, left, right. A new array is built each time, so code
    /// still looping over the old snapshot is not disturbed.
    /// </summary>
    private void RefreshBarList()
    {
        var list = new List<IGridBar>();

        if (_topBar != null) {
            list.Add(_topBar);
        }

        if (_bottomBar != null) {
            list.Add(_bottomBar);
        }

        if (_leftBar != null) {
            list.Add(_leftBar);
        }

        if (_rightBar != null) {
            list.Add(_rightBar);
        }

        _bars = list.ToArray();
    }

    #endregion

    #region BarsDesigner: Design

    /// <summary>
    /// CreateBar reads this flag, so bars created while design mode is on start in design mode as
    /// well.
    /// </summary>
    public bool IsBarsDesignMode { get; private set; }

    /// <summary>
    /// Marshals to the UI thread because bar state is bound to the view. The shell flag and every
    /// existing bar are switched together within the same UI-thread action.
    /// </summary>
    public void SetBarsState(bool isDesignMode)
    {
        UiUtil.ExecuteOnUIThread(() => {
            IsBarsDesignMode = isDesignMode;
            foreach (var bar in _bars) {
                bar.IsDesignMode = isDesignMode;
            }
        });
    }

    /// <summary>
    /// The single place where bars are created, so every new bar picks up the current design mode.
    /// </summary>
    private IGridBar CreateBar(Dock dock)
    {
        IGridBar bar = _infr.CreateBar(dock);
        if (IsBarsDesignMode) {
            bar.IsDesignMode = true;
        }

        return bar;
    }

    #endregion

    #region BarsDesigner: Edit Design

    /// <summary>
    /// The selected design item is held weakly, so the selection alone does not keep a removed item
    /// alive.
    /// </summary>
    private readonly WeakReference<IGridBarItem> _barsDesignItem = new WeakReference<IGridBarItem>(null);

    /// <summary>
    /// Returns null both when nothing is selected and when the selected item has been
    /// garbage-collected.
    /// </summary>
    public IGridBarItem BarsDesignItem {
        get {
            if (_barsDesignItem.TryGetTarget(out var bar)) {
                return bar;
            }

            return null;
        }
    }

    /// <summary>
    /// Reselecting the same item does nothing and raises no event. Otherwise the old item's flag is
    /// cleared, the new item's flag is set and the reference is replaced. One DesignItemChanged
    /// event is then raised with the new item's owner bar, or null when the selection is cleared.
    /// </summary>
    public void SetBarsDesignItem(IGridBarItem item)
    {
        _barsDesignItem.TryGetTarget(out var bar);

        if (bar == item) {
            return;
        }

        if (bar != null) {
            bar.IsDesignItem = false;
        }

        if (item != null) {
            item.IsDesignItem = true;
        }

        _barsDesignItem.SetTarget(item);
        _infr.BarModifiedEvent.Raise(EnumBarModifyingType.DesignItemChanged, item?.Owner);
    }

    /// <summary>
    /// Raised with the owner bar so listeners know which bar's content changed.
    /// </summary>
    public void OnBarItemAdded(IGridBarItem item)
    {
        _infr.BarModifiedEvent.Raise(EnumBarModifyingType.BarContent, item.Owner);
    }

    /// <summary>
    /// When the removed item is the selected one, the selection is cleared first. Listeners then
    /// get DesignItemChanged with null, followed by BarContent for the item's bar.
    /// </summary>
    public void OnBarItemRemoved(IGridBarItem item)
    {
        if (_barsDesignItem.TryGetTarget(out var bar) && bar == item) {
            SetBarsDesignItem(null);
        }

        _infr.BarModifiedEvent.Raise(EnumBarModifyingType.BarContent, item.Owner);
    }

    /// <summary>
    /// A modified bar may no longer contain the selected item, so the selection is dropped when its
    /// owner is this bar. TryGetTarget returns true only for a live target, so `item` is not null
    /// when Owner is read.
    /// </summary>
    public void OnBarModified(IGridBar bar)
    {
        if (_barsDesignItem.TryGetTarget(out var item) && item.Owner == bar) {
            SetBarsDesignItem(null);
        }

        _infr.BarModifiedEvent.Raise(EnumBarModifyingType.BarContent, bar);
    }

    #endregion

    #region Workspace holders

    public void OnGotKeyboardFocus()
    {

    }

    /// <summary>
    /// Write-only helper used when a holder gets focus or is looked up with activation. Holders in
    /// extra windows or in the split never become the current tab; tab holders and unowned holders
    /// do, and a null value is ignored.
    /// </summary>
    private IWorkspaceHolder FocusedWorkspaceHolder {
        set {
            if (value == null) {
                return;
            }

            var type = value.OwnerType;
            if (type != WorkspaceOwnerType.ShellWindows && type != WorkspaceOwnerType.ShellSplit) {
                SetCurrentTabWorkspaceHolder(value);
            }
        }
    }

    /// <summary>
    /// Setting this goes through the same guarded path as focus changes, including activation of
    /// the holder in the tab container.
    /// </summary>
    public IWorkspaceHolder CurrentTabWorkspaceHolder {
        get {
            return _currentTabWorkspaceHolder;
        }
        set {
            SetCurrentTabWorkspaceHolder(value);
        }
    }

    /// <summary>
    /// Только для вызова при взаимодействии с контейнерами вкладок и окон
    /// </summary>
    private void SetCurrentTabWorkspaceHolder(IWorkspaceHolder value)
    {
        // When a nested call arrives during an update, the guard makes it return at once. The
        // `finally` block resets the guard even if a handler throws, so later tab changes are not
        // blocked.
        if (_guardSetCurrentTab) {
            return;
        }

        _guardSetCurrentTab = true;

        try {
            // When the same holder is set again, both blocks below are skipped, so no events are
            // raised and the subscription is not touched.
            bool valueHasBeenChanged = _currentTabWorkspaceHolder != value;

            // Отсоединяем и присоеденяем обработчики до оповещения об изменении
            if (valueHasBeenChanged) {
                // The handler is moved from the old holder to the new one before any notification,
                // so a workspace swap raised by a subscriber is already reported for the new
                // holder.
                UnWireCurrentTabWorkspaceHolder();

                _currentTabWorkspaceHolder = value;

                // The tab container is then told to activate the holder with no positional hints
                // (not next to the active tab, index -1); the guard keeps its callback from
                // re-entering.
                WireCurrentTabWorkspaceHolder();

                // Могли ещё остаться пусты холдер, если нажимаем Control+F, когда только одна вкладка
                ActivateTabContainerItem(value, false, -1);
            }

            if (valueHasBeenChanged) {
                NotifyOfPropertyChange(() => CurrentTabWorkspaceHolder);
                CurrentTabChangedEvent.Raise(_currentTabWorkspaceHolder);

                // Assigning through the property raises CurrentTabWorkspaceChangedEvent only when
                // the workspace differs. Two holders that share one workspace therefore produce no
                // workspace event. A null holder yields a null workspace.
                CurrentTabWorkspace = _currentTabWorkspaceHolder?.Workspace;
            }
        } finally {
            _guardSetCurrentTab = false;
        }
    }

    private void WireCurrentTabWorkspaceHolder()
    {
        _currentTabWorkspaceHolder?.WorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);
    }

    private void UnWireCurrentTabWorkspaceHolder()
    {
        _currentTabWorkspaceHolder?.WorkspaceChangedEvent.RemoveHandler(OnCurrentTabWorkspaceChanged);
    }

    /// <summary>
    /// Keeps the cached workspace in step when the current holder replaces its workspace without a
    /// tab switch.
    /// </summary>
    private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object _)
    {
        CurrentTabWorkspace = workspace;
    }

    /// <summary>
    /// Assigned only from this class; the setter ignores equal values, so its event marks a real
    /// change.
    /// </summary>
    public IWorkspace CurrentTabWorkspace {
        get => _currentTabWorkspace;
        private set {
            if (_currentTabWorkspace == value) {
                return;
            }

            _currentTabWorkspace = value;
            NotifyOfPropertyChange(() => CurrentTabWorkspace);
            CurrentTabWorkspaceChangedEvent.Raise(_currentTabWorkspace);
        }
    }

    /// <summary>
    /// Appends without activating and without going through ActivateTabContainerItem, so positional
    /// hints from an earlier call are not applied here.
    /// </summary>
    public void AddTabWorkspaceHolder(IWorkspaceHolder holder)
    {
        _tabContainer.Items.Add(holder);
    }

    /// <summary>
    /// Split holders cannot be detached, only closed. A holder in an extra window moves to the
    /// tabs; any other owner, including an unowned holder, moves to an extra window.
    /// </summary>
    public async Task ToggleWorkspaceHolder(IWorkspaceHolder holder)
    {
        if (holder == null) {
            return;
        }

        if (holder.OwnerType == WorkspaceOwnerType.ShellSplit) {
            // Отсоединить с сплита нельзя. Только закрыть.
            return;
        }

        var newLocation = holder.OwnerType == WorkspaceOwnerType.ShellWindows ? WorkspaceOwnerType.ShellTabs : WorkspaceOwnerType.ShellWindows;
        await MoveWorkspaceHolder(holder, newLocation);
    }

    /// <summary>
    /// The holder is first taken out of its current container with a gentle removal.
    /// OnWorkspaceHolderRemoved then skips the removed event and the closed-tab history, and resets
    /// the owner to None, so the activation call below accepts the holder. Any target other than
    /// split or windows, including ShellTabs, ends up in the tabs.
    /// </summary>
    public async Task MoveWorkspaceHolder(IWorkspaceHolder holder, WorkspaceOwnerType newLocation)
    {
        if (!CanMoveWorkspaceHolder(holder, newLocation)) {
            return;
        }

        // Удаляем без оповещения
        await GentleRemoveWorkspaceHolderFromParent(holder);
        switch (newLocation)
        {
            case WorkspaceOwnerType.ShellSplit: ActivateSplitWorkspaceHolder(holder); break;
            case WorkspaceOwnerType.ShellWindows: ActivateWinWorkspaceHolder(holder); break;
            default: ActivateTabWorkspaceHolder(holder); break;
        }
    }

    /// <summary>
    /// Пока что применяется только для сплита
    /// </summary>
    public bool CanMoveWorkspaceHolder(IWorkspaceHolder holder, WorkspaceOwnerType newLocation)
    {
        // Only a move into the split has conditions: the split layout feature must be enabled and
        // the split must not already be in use. Any move of a non-null holder to tabs or windows
        // is allowed.
        if (holder == null) {
            return false;
        }

        if (newLocation == WorkspaceOwnerType.ShellSplit) {
            if (Feature.SplitLayout.IsDisabled) {
                return false;
            }

            if (SplitManager.InUse) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only an unowned holder (owner None) honours the preferences. It goes to a window if asked
    /// and the window position is valid; otherwise to the split if asked; otherwise to a tab. A
    /// holder that already has an owner is simply re-activated where it is. Unknown owner types are
    /// ignored.
    /// </summary>
    public void ActivateWorkspaceHolder(IWorkspaceHolder holder, WorkspacePreferences workspacePreferences = null)
    {
        workspacePreferences ??= WorkspacePreferences.TailTab;

        bool toWindow = false;
        bool toSplit = false;
        bool addNextToActive = false;
        switch (holder.OwnerType)
        {
            case WorkspaceOwnerType.None:
                addNextToActive = true;
                toSplit = workspacePreferences.IsSplit;
                toWindow = workspacePreferences.IsWindow;
                // An invalid window position does not cancel the request; the holder falls through
                // to the split or to a tab instead.
                if (toWindow && !_infr.IsValidWindowPosition(workspacePreferences)) {
                    toWindow = false;
                }

                break;
            case WorkspaceOwnerType.ShellWindows: toWindow = true; break;
            case WorkspaceOwnerType.ShellSplit: toSplit = true; break;
            case WorkspaceOwnerType.ShellTabs: break;
            default: return;
        }

        if (toWindow) {
            ActivateWinWorkspaceHolder(holder, workspacePreferences);
            return;
        }

        if (toSplit) {
            ActivateSplitWorkspaceHolder(holder, workspacePreferences);
            return;
        }

        // Positional hints apply only to unowned holders whose preferences do not ask for a
        // window. Example: a NextToActiveTab preference with a new holder passes its
        // next-to-active flag and index on. An existing tab holder gets false and -1, so it is
        // just activated where it already is.
        bool isAddNextToActive = false;
        int addWithIndex = -1;
        if (addNextToActive) {
            if (!workspacePreferences.IsWindow) {
                isAddNextToActive = workspacePreferences.IsAddNextToActive;
                addWithIndex = workspacePreferences.AddWithIndex;
            }
        }

        ActivateTabWorkspaceHolder(holder, isAddNextToActive, addWithIndex);
    }
    
    /// <summary>
    /// Holders owned by extra windows or the split are left alone, so this cannot steal them into
    /// the tabs. Tab holders and unowned holders are passed to the tab container.
    /// </summary>
    public void ActivateTabWorkspaceHolder(IWorkspaceHolder holder, bool isAddNextToActive = false, int addWithIndex = -1)
    {
        if (holder.OwnerType == WorkspaceOwnerType.ShellWindows) {
            return;
        }

        if (holder.OwnerType == WorkspaceOwnerType.ShellSplit) {
            return;
        }

        ActivateTabContainerItem(holder, isAddNextToActive, addWithIndex);
    }

    /// <summary>
    /// Holders owned by tabs or the split are left alone. Window preferences are coerced to a valid
    /// position by the infrastructure. Preferences that do not describe a window are dropped, so
    /// the container falls back to its own placement.
    /// </summary>
    public void ActivateWinWorkspaceHolder(IWorkspaceHolder holder, WorkspacePreferences workspacePreferences = null)
    {
        if (holder.OwnerType == WorkspaceOwnerType.ShellTabs) {
            return;
        }

        if (holder.OwnerType == WorkspaceOwnerType.ShellSplit) {
            return;
        }

        if (workspacePreferences != null) {
            if (workspacePreferences.IsWindow) {
                _infr.CoerceWindowPosition(workspacePreferences);
            } else {
                workspacePreferences = null;
            }
        }
        
        ActivateWinContainerItem(holder, workspacePreferences);
    }

    /// <summary>
    /// Refuses holders owned by tabs or windows. The holder must also implement
    /// IWorkspaceHolderInternal, because the cast throws InvalidCastException otherwise.
    /// </summary>
    public void ActivateSplitWorkspaceHolder(IWorkspaceHolder holder, WorkspacePreferences workspacePreferences = null)
    {
        if (holder.OwnerType == WorkspaceOwnerType.ShellTabs) {
            return;
        }

        if (holder.OwnerType == WorkspaceOwnerType.ShellWindows) {
            return;
        }

        SplitManager.ShowCore((IWorkspaceHolderInternal)holder, workspacePreferences);
    }

    /// <summary>
    /// The container reads its placement hints when it activates an item, so both hints are set on
    /// every call. This way values from an earlier call never leak into a later activation from
    /// this class.
    /// </summary>
    private void ActivateTabContainerItem(IWorkspaceHolder item, bool isAddNextToActive, int addWithIndex)
    {
        _tabContainer.IsAddNextToActive = isAddNextToActive;
        _tabContainer.AddWithIndex = addWithIndex;

        _tabContainer.ActivateItem(item);
    }

    private void ActivateWinContainerItem(IWorkspaceHolder item, WorkspacePreferences workspacePreferences)
    {
        _winContainer.ActivateItem(item, workspacePreferences);
    }

    // --------------

    public int GetTabIndex(IWorkspaceHolder item)
    {
        // Returns -1 when the holder is not among the tabs, for example when it is in a window or
        // the split.
        return _tabContainer.Items.IndexOf(item);
    }

    /// <summary>
    /// Out-of-range indices are ignored, which also makes this a no-op on an empty tab list.
    /// </summary>
    public void SetTabIndex(int index)
    {
        if (index < 0 || index >= _tabContainer.Items.Count) {
            return;
        }

        var tabWsHolder = _tabContainer.Items[index];
        ActivateTabContainerItem(tabWsHolder, false, -1);
    }

    // -------------

    public void AddTabStartPage()
    {
        // The new holder is unowned, so ActivateTabWorkspaceHolder passes it to the tab container
        // with default placement.
        var workspace = CreateStartPageWorkspace();
        var holder = _infr.CreateWorkspaceHolder(workspace, WorkspaceHolderLockSeverity.None);
        ActivateTabWorkspaceHolder(holder);
    }

    public void AddExtraWindowStartPage()
    {
        // Same construction as a start-page tab, but routed to the window container with no
        // preferences.
        var workspace = CreateStartPageWorkspace();

        var holder = _infr.CreateWorkspaceHolder(workspace, WorkspaceHolderLockSeverity.None);
        ActivateWinWorkspaceHolder(holder);
    }

    /// <summary>
    /// When the infrastructure supplies no start page, the result is an empty canvas workspace with
    /// no bed.
    /// </summary>
    private CanvasWs CreateStartPageWorkspace()
    {
        var workspace = _infr.CreateCanvasWorkspace();
        var startPage = _infr.CreateStartPage();
        if (startPage != null) {
            workspace.DecorateDocumentAndSetBed(startPage, ChangeOverlays.Custom);
        }

        return workspace;
    }

    public void CloseCurrentTab()
    {
        // Asks the holder to close, which lets its own guards refuse; nothing happens when there
        // is no current tab.
        _currentTabWorkspaceHolder?.TryClose();
    }

    public void CloseCurrentExtraWindow()
    {
        _currentTabWorkspaceHolder?.TryClose();
    }

    /// <summary>
    /// Used to keep the tab strip from being left empty: adds a start page only when no tab exists.
    /// </summary>
    public void EnsureAtLeastOneTabIsOpen()
    {
        if (_tabContainer.Items.Count == 0) {
            AddTabStartPage();
        }
    }

    public async Task EnsureMainSchemeIsOpen()
    {
        // Looks up documents by a fixed tag and takes the first one, if any.
        // OpenDocumentWithGlobalDocId then activates an already open copy instead of opening a
        // second one.
        var documentDto = (await _infr.DbService.FindDocumentsByTag("Главная схема")).ElementAtOrDefault(0);
        if (documentDto == null) {
            return;
        }
        
        await OpenDocumentWithGlobalDocId(documentDto.Id);
    }

    /// <summary>
    /// Wraps around at the end. Example: with three tabs and the current one at index 2, next
    /// becomes 3 and is reset to 0. When the current holder is not a tab, its index is -1 and the
    /// first tab is activated.
    /// </summary>
    public void ActivateNextTab()
    {
        if (_currentTabWorkspaceHolder == null) {
            return;
        }
        
        var currentIndex = GetTabIndex(_currentTabWorkspaceHolder);
        var nextIndex = currentIndex + 1;
        if (nextIndex >= _tabContainer.Items.Count) {
            nextIndex = 0;
        }
        
        SetTabIndex(nextIndex);
    }

    /// <summary>
    /// Wraps around at the start. Example: with three tabs and the current one at index 0, previous
    /// becomes -1 and is set to 2. On an empty tab list the result is -1, which SetTabIndex
    /// ignores.
    /// </summary>
    public void ActivatePreviousTab()
    {
        if (_currentTabWorkspaceHolder == null) {
            return;
        }
        
        var currentIndex = GetTabIndex(_currentTabWorkspaceHolder);
        var previousIndex = currentIndex - 1;
        if (previousIndex < 0) {
            previousIndex = _tabContainer.Items.Count - 1;
        }
        
        SetTabIndex(previousIndex);
    }
    
    /// <summary>
    /// Closes through the owning container with close set to true. A holder found in neither
    /// container, such as the split holder, is left untouched.
    /// </summary>
    public void CloseWorkspaceHolder(IWorkspaceHolder holder)
    {
        if (_tabContainer.Items.Contains(holder)) {
            _tabContainer.DeactivateItem(holder, true);
        } else if (_winContainer.Items.Contains(holder)) {
            _winContainer.DeactivateItem(holder, true);
        }
    }

    /// <summary>
    /// Tries the containers in order, tabs, then windows, then split, and stops at the first that
    /// reports it removed the holder. The holder is marked as being gently removed, so no removal
    /// event or history entry is produced.
    /// </summary>
    public async Task GentleRemoveWorkspaceHolderFromParent(IWorkspaceHolder holder)
    {
        if (await _tabContainer.GentleRemoveItemFromParent(holder)) {
            return;
        }

        if (await _winContainer.GentleRemoveItemFromParent(holder)) {
            return;
        }

        await SplitManager.GentleRemoveItemFromParent(holder);
    }

    #endregion

    #region JournalTab: API

    /// <summary>
    /// Only tab additions need the view to recheck its tab headers.
    /// </summary>
    internal void OnWorkspaceHolderAdded(IWorkspaceHolderInternal holder, WorkspaceOwnerType ownerType)
    {
        if (ownerType == WorkspaceOwnerType.ShellTabs) {
            OrderCheckTabHeaders();
        }
    }

    /// <summary>
    /// A gentle removal, made for a move, skips the removed event and the closed-tab history; both
    /// only apply to a real close. Header checks and bringing the main window forward still run in
    /// either case. The owner is reset to None last, so the holder can be placed again through the
    /// unowned branch of ActivateWorkspaceHolder.
    /// </summary>
    internal void OnWorkspaceHolderRemoved(IWorkspaceHolderInternal holder, WorkspaceOwnerType ownerType)
    {
        if (!holder.InGentleRemovingFromParent) {
            WorkspaceHolderRemovedEvent.Raise(holder);

            if (ownerType == WorkspaceOwnerType.ShellTabs && holder.Workspace != null) {
                PushClosedTab(holder);
            }
        }

        if (ownerType == WorkspaceOwnerType.ShellTabs) {
            OrderCheckTabHeaders();
        } else if (ownerType == WorkspaceOwnerType.ShellWindows) {
            if (!ExistsExtraWindows()) {
                BringToFrontMainWindow();
            }
        }

        // Сбрасываем владельца
        holder.OwnerType = WorkspaceOwnerType.None;
    }

    /// <summary>
    /// Takes the tab's index from the holder before it is serialized. Start pages are not recorded.
    /// </summary>
    private void PushClosedTab(IWorkspaceHolderInternal holder)
    {
        var index = holder.TempIndex;

        // Главная вкладка не интересна
        if (holder.Workspace is ICanvasWorkspace { Bed.FactoryId: { } bedFactoryId } && bedFactoryId.Equals(VarKeys.StartPage)) {
            return;
        }

        // Делаем копию элемента, которую можно будет дальше таскать по целму приложению...
        var sbCloned = new StringBuilder();
        // The holder is turned into XML text, so the history does not keep the closed holder or
        // its workspace alive.
        EnvironmentSerializer.SerializeWorkspaceHolderToString(holder, sbCloned);
        var xmlCloned = sbCloned.ToString();
        // Newest first; when an 11th entry is inserted, the oldest one at the end is dropped, so
        // the history holds at most ten tabs.
        _historyOfClosedTabs.Insert(0, (index, xmlCloned));

        if (_historyOfClosedTabs.Count > 10) {
            _historyOfClosedTabs.RemoveAt(_historyOfClosedTabs.Count - 1);
        }
    }
    
    /// <summary>
    /// Returns and removes the newest entry, so repeated reopen calls restore tabs in reverse order
    /// of closing. Returns null when the history is empty.
    /// </summary>
    private (int index, string xml)? PopClosedTab()
    {
        if (_historyOfClosedTabs.Count == 0) {
            return null;
        }

        var result = _historyOfClosedTabs[0];
        _historyOfClosedTabs.RemoveAt(0);
        return result;
    }
    
    public async Task OpenClosedTabAsync()
    {
        var element = PopClosedTab();
        if (element == null) {
            return;
        }

        var xmlCloned = element.Value.xml;
        // The loader rebuilds the tab from the XML and is given the recorded index, so the tab can
        // come back at its old position.
        await EnvironmentLoader.OpenTabAsync(xmlCloned, element.Value.index);
    }

    /// <summary>
    /// Lets a command bind its enabled state to whether anything is left to reopen.
    /// </summary>
    public bool CanOpenClosedTab()
    {
        return _historyOfClosedTabs.Count > 0;
    }

    #endregion

    #region LoadDocuments

    private static WorkspaceOwnerType CoerceWorkspaceHolderOwnerQuick(IWorkspaceHolder holder)
    {
        // Быстрый (приблизительный) способ определения места - только по isXXX
        if (holder == null) {
            // A null holder has no owner; otherwise the holder's own CoerceOwnerType is used.
            return WorkspaceOwnerType.None;
        }

        return holder.CoerceOwnerType();
    }

    /// <summary>
    /// Needs a document that sits in a holder with a workspace; otherwise it does nothing. Focusing
    /// goes through FocusedWorkspaceHolder, so a document in an extra window or the split is
    /// activated there without becoming the current tab.
    /// </summary>
    public void ActivateExistedDocument(DocumentWithLocation location)
    {
        var holder = location.Document?.TryGetWorkspaceHolder();
        var ws = holder?.Workspace;
        if (ws == null) {
            return;
        }

        FocusedWorkspaceHolder = holder;
        ws.ActivateExistedDocument(location);
    }

    /// <summary>
    /// Common path for showing a new document. It picks a holder and makes sure it has a canvas
    /// workspace, then builds the document through the supplied delegate. Next it lets the caller
    /// adjust the document, places it as the workspace bed and finally activates the holder. When
    /// globalDocId is given, the workspace is tagged with it and the document content is locked,
    /// which lets OpenDocumentWithGlobalDocId find the tab later.
    /// </summary>
    public T ShowDocumentHCore<T>(
        IWorkspaceHolder holder,
        VarKey docId,
        object documentContext,
        Func<VarKey, object, T> getDoc,
        Action<T> proceedDoc,
        bool isAddNextToActive,
        Guid? globalDocId = null
    ) where T : class, IDocument
    {
        // A new holder replaces the given one when none was given, when its workspace is locked,
        // or when its canvas bed is locked. Example: a holder whose canvas has a locked bed keeps
        // its document, and the new document opens in a fresh holder. A holder without a workspace
        // is reused.
        var createNew = holder == null;
        if (!createNew && holder.Workspace != null) {
            if (holder.IsWorkspaceLocked) {
                createNew = true;
            } else if (holder.Workspace is ICanvasWorkspace cw && cw.IsBedLocked) {
                createNew = true;
            }
        }

        if (createNew) {
            holder = _infr.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
        }

        // An existing non-canvas workspace is replaced by a new canvas workspace; an existing
        // canvas is reused, and its bed is replaced below.
        var workspace = holder.Workspace as ICanvasWorkspace ?? _infr.CreateCanvasWorkspace();
        if (globalDocId != null) {
            // Уже здесь стоит назначить, чтобы значение верно установилось при инициализации документа
            workspace.GlobalDocId = globalDocId.Value;
        }

        // The workspace is attached before the document is created, so the document is built for a
        // holder that already has its workspace.
        holder.Workspace = workspace;

        var doc = getDoc(docId, documentContext);
        proceedDoc?.Invoke(doc);

        if (globalDocId != null) {
            // Locking happens after proceedDoc runs, so caller adjustments are still applied to a
            // document that opens by global id.
            doc.LockContent();
        }

        workspace.DecorateDocumentAndSetBed(doc, ChangeOverlays.Custom);

        // A reused holder keeps its owner, so preferences matter only for the new holders created
        // above.
        ActivateWorkspaceHolder(holder, isAddNextToActive ? WorkspacePreferences.NextToActiveTab : WorkspacePreferences.TailTab);
        return doc;
    }

    public void ShowDocumentH(IWorkspaceHolder holder, IDocument doc)
    {
        // Shows a document object that already exists; the delegate ignores its arguments and
        // returns it, and placement is next to the active tab.
        ShowDocumentHCore(holder, VarKey.Empty, null, (_, _) => doc, null, true);
    }

    public IDocument ShowDocumentH(
        IWorkspaceHolder holder,
        VarKey factoryId,
        Type iocType = null,
        VarKey docId = null,
        object documentContext = null,
        Action<IDocument> proceedDoc = null
    )
    {
        // The infrastructure builds the document from the factory id and the optional IoC type;
        // placement is always next to the active tab.
        return ShowDocumentHCore(holder, docId, documentContext, (_, _) => _infr.MakeDocument(factoryId, iocType, docId, documentContext),
            proceedDoc, true);
    }

    public T ShowDocumentH<T>(
        IWorkspaceHolder holder,
        VarKey factoryId,
        VarKey docId = null,
        object documentContext = null,
        Action<T> proceedDoc = null
    ) where T : class, IDocument
    {
        // proceedDoc is passed on, as in the overload that also takes iocType.
        return ShowDocumentHCore(holder, docId, documentContext, (_, _) => _infr.MakeDocument<T>(factoryId, typeof(T), docId, documentContext), proceedDoc,
            true);
    }

    public T ShowDocumentH<T>(
        IWorkspaceHolder holder,
        VarKey factoryId,
        Type iocType,
        VarKey docId = null,
        object documentContext = null,
        Action<T> proceedDoc = null
    ) where T : class, IDocument
    {
        // Same as the previous overload but with an explicit IoC type, which may differ from T.
        return ShowDocumentHCore(holder, docId, documentContext, (_, _) => _infr.MakeDocument<T>(factoryId, iocType, docId, documentContext),
            proceedDoc, true);
    }

    public IDocument ShowDocumentH(
        IWorkspaceHolder holder,
        IDocFactory factory,
        VarKey docId = null,
        object documentContext = null,
        Action<IDocument> proceedDoc = null
    )
    {
        // The factory is checked up front; the delegate would otherwise fail only when the core
        // method calls it.
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));

        return ShowDocumentHCore(holder, docId, documentContext,
            (_, _) => factory.MakeDocument<IDocument>(docId, documentContext), proceedDoc, true);
    }

    /// <summary>
    /// Documents whose factory has a show configuration are treated as singletons unless
    /// isSuppressSingleton is set. Such a document is fetched from the singleton service and shown
    /// through that service instead of being created here. All other documents go through
    /// ShowDocumentHCore.
    /// </summary>
    public T ShowDocumentCore<T>(
        IDocFactory factory,
        IWorkspaceHolder preferredHolder,
        VarKey docId,
        object documentContext,
        bool isAddNextToActive,
        bool isSuppressSingleton
    ) where T : class, IDocument
    {
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));

        if (factory.ShowDocConf != null && !isSuppressSingleton) {
            // Уже был показан ранее? (как только объект заходит в сингл??? то обертку нужно скорее всего создавать заново...)
            var doc = factory.ShowDocConf.SingletonService.GetDocument(factory.ShowDocConf.SingletonId) as T;
            // The existing singleton instance is updated in place: a non-null docId switches its
            // document id, and only when there is no docId is documentContext applied as custom
            // settings. A singleton that cannot be cast to T is skipped by the null-conditional
            // calls.
            if (!VarKey.IsNull(docId)) {
                doc?.TryChangeDocIdAsync(docId, documentContext);
            } else if (documentContext != null) {
                doc?.ApplyCustomSettings(documentContext);
            }
            

            WorkspacePreferences preferences;
            // A split singleton is placed with the configured side and band width; preferredHolder
            // and isAddNextToActive are not used on this path.
            if (factory.ShowDocConf.IsSplit) {
                preferences = new CustomWorkspacePreferences(
                    factory.ShowDocConf.Side,
                    factory.ShowDocConf.BandWidth
                );
            } else {
                var customIndex = -1;
                if (preferredHolder != null) {
                    // When the preferred holder is a tab, it is closed and its index reused, so
                    // the same document is not shown twice. Example: preferred tab at index 2
                    // gives the singleton a tab preference with index 2. A preferred holder that
                    // is not a tab leaves the index at -1 and is not closed.
                    customIndex = GetTabIndex(preferredHolder);
                    if (customIndex != -1) {
                        // Закрываем, т.к. после подстановки синглетоны получается два раза один и тот же документ
                        preferredHolder.TryClose();
                    }
                }

                if (customIndex != -1) {
                    preferences = CustomWorkspacePreferences.ForTab(false, customIndex);
                } else {
                    preferences = isAddNextToActive ? WorkspacePreferences.NextToActiveTab : WorkspacePreferences.TailTab;
                }
            }

            // The singleton is shown before the null check below, so the service is asked to show
            // it even when the instance could not be cast to T.
            factory.ShowDocConf.SingletonService.Show(factory.ShowDocConf.SingletonId, preferences);

            if (doc == null) {
                // Reached when the singleton service returned no instance, or one that is not a T.
                throw new SystemException("ERROR");
            }

            return doc;
        }

        // Non-singleton path: a new document is made by the factory and shown in the preferred
        // holder, or in a new one.
        return ShowDocumentHCore(preferredHolder, docId, documentContext,
            (_, _) => factory.MakeDocument<T>(docId, documentContext), null, isAddNextToActive);
    }

    public T ShowDocument<T>(IDocFactory factory, IWorkspaceHolder preferredHolder = null, VarKey docId = null, object documentContext = null,
        bool isSuppressSingleton = false)
        where T : class, IDocument
    {
        // Public entry points always use next-to-active placement for newly created tabs.
        return ShowDocumentCore<T>(factory, preferredHolder, docId, documentContext, true, isSuppressSingleton);
    }

    public IDocument ShowDocument(IDocFactory factory, IWorkspaceHolder preferredHolder = null, VarKey docId = null, object documentContext = null,
        bool isSuppressSingleton = false)
    {
        return ShowDocumentCore<IDocument>(factory, preferredHolder, docId, documentContext, true, isSuppressSingleton);
    }

    public T ShowDocument<T>(VarKey factoryId, IWorkspaceHolder preferredHolder = null, VarKey docId = null, object documentContext = null,
        bool isSuppressSingleton = false) where T : class, IDocument
    {
        // A factory id that the regular factory service cannot resolve gives a null factory, which
        // ShowDocumentCore rejects with ArgumentNullException.
        var factory = Infr.RegularDocFactoryService.FindFactory(factoryId);
        return ShowDocumentCore<T>(factory, preferredHolder, docId, documentContext, true, isSuppressSingleton);
    }

    public IDocument ShowDocument(VarKey factoryId, IWorkspaceHolder preferredHolder = null, VarKey docId = null, object documentContext = null,
        bool isSuppressSingleton = false)
    {
        return ShowDocument<IDocument>(factoryId, preferredHolder, docId, documentContext, isSuppressSingleton);
    }

    public IDocument ShowDocument(DocCallDescriptor descriptor, IWorkspaceHolder preferredHolder = null,
        bool isSuppressSingleton = false)
    {
        // A missing descriptor or factory id yields null without throwing. Only the factory id and
        // document id are taken from the descriptor.
        if (descriptor?.FactoryId == null) {
            return null;
        }

        return ShowDocument<IDocument>(descriptor.FactoryId, preferredHolder, descriptor.DocId, null, isSuppressSingleton);
    }

    public void OpenDocumentInTab(
        IWorkspaceHolder holder,
        VarKey factoryId,
        VarKey docId = null,
        object documentContext = null,
        bool activateAfterOpening = true,
        bool isSuppressSingleton = false
    )
    {
        // The events monitor factory goes to the infrastructure's live event monitor, with the
        // document id passed as a string; every other factory goes through ShowDocument.
        if (VarKey.Equals(factoryId, VarKeys.EventsMonitor)) {
            _infr.ShowDocumentForLiveEventMonitor(docId?.AsString(), true, holder);
        } else {
            ShowDocument(factoryId, holder, docId, documentContext, isSuppressSingleton);
        }
    }

    public void OpenDocumentInThisTab(
        IWorkspaceHolder holder,
        VarKey factoryId,
        VarKey docId = null,
        object documentContext = null,
        bool isSuppressSingleton = false
    )
    {
        // Same as OpenDocumentInTab with the caller's holder as the preferred one;
        // ShowDocumentHCore decides whether that holder can actually be reused.
        OpenDocumentInTab(holder, factoryId, docId, documentContext, true, isSuppressSingleton);
    }

    public void OpenDocumentInNewTab(
        VarKey factoryId,
        VarKey docId = null,
        object documentContext = null,
        bool activateAfterOpening = true,
        bool isSuppressSingleton = false
    )
    {
        // Passing a null holder makes ShowDocumentHCore, or the singleton path, create the
        // placement itself.
        OpenDocumentInTab(null, factoryId, docId, documentContext, activateAfterOpening, isSuppressSingleton);
    }

    public void OpenDocumentInNewOrExistingTab(
        VarKey factoryId,
        VarKey docId = null,
        object documentContext = null
    )
    {
        // Reuses any canvas holder in tabs, windows or the split whose bed came from the same
        // factory. The document id is ignored for that match, so a second document from the same
        // factory activates the first one.
        var existingHolder = FindExistingHolderByFactoryId(factoryId);
        if (existingHolder != null) {
            ActivateWorkspaceHolder(existingHolder);
            if (documentContext != null) {
                // The cast holds because the search only matches holders with canvas workspaces.
                // The context is applied only when the bed is an IDocumentBase.
                var doc = ((ICanvasWorkspace)existingHolder.Workspace).Bed as IDocumentBase;
                doc?.ApplyCustomSettings(documentContext);
            }
            return;
        }
        
        OpenDocumentInNewTab(factoryId, docId, documentContext);
    }

    /// <summary>
    /// Returns the first match in tab, window, split order, or null. Beds that are not Document
    /// instances are skipped.
    /// </summary>
    private IWorkspaceHolder FindExistingHolderByFactoryId(VarKey factoryId)
    {
        IWorkspaceHolder foundHolder = null;
        IterateWorkspaces<ICanvasWorkspace>(true, true, true, (holder, ws) => {
            if (ws.Bed is not Document doc) {
                return false;
            }
            
            if (!doc.FactoryId.Equals(factoryId)) {
                return false;
            }

            foundHolder = holder;
            return true;
        });
        
        return foundHolder;
    }

    /// <summary>
    /// Resolves the document type first, querying the database only when docType is Undefined. An
    /// unknown type returns false before any tab is touched. Each location maps to one of the open
    /// methods below; an unhandled location returns false.
    /// </summary>
    public async Task<bool> TryOpenDocument(
        DocumentOpenOptions options,
        Guid docId,
        DocumentType docType = DocumentType.Undefined,
        object context = null,
        bool isSuppressSingleton = false
    )
    {
        var typeInfo = await EnsureDocTypeInfoAsync(docId, docType);
        if (typeInfo == null) {
            return false;
        }
        
        switch (options.Location)
        {
            case DocumentOpenLocation.ThisTab: {
                OpenDocumentInThisTab(options.TabHolder, typeInfo.DocFactoryId, new VarKey(docId), context, isSuppressSingleton);
                return true;
            }
            case DocumentOpenLocation.NewTab: {
                OpenDocumentInNewTab(typeInfo.DocFactoryId, new VarKey(docId), context, true, isSuppressSingleton);
                return true;
            }
            // Unique tab means that an open workspace with the same global id is reused. The
            // holder is null, so a new one is created when none exists.
            case DocumentOpenLocation.UniqueTab: {
                // Поищем уже открытую схему
                await OpenDocumentWithGlobalDocId(docId, typeInfo.DocType, null, context);
                return true;
            }
            // The overview is shown through the caller's modal service; isSuppressSingleton is
            // passed but does not affect that path.
            case DocumentOpenLocation.Overview: {
                await OpenDocumentInOverview(options.ModalService, docId, typeInfo.DocType, context, isSuppressSingleton);
                return true;
            }
            default: {
                return false;
            }
        }
    }

    /// <summary>
    /// Wraps the global id into a document key and opens it in a new tab with the factory chosen
    /// for its document type.
    /// </summary>
    public async Task<bool> OpenDocumentInNewTab(Guid globalDocId, DocumentType docType = DocumentType.Undefined, object documentContext = null,
        bool isSuppressSingleton = false)
    {
        var typeInfo = await EnsureDocTypeInfoAsync(globalDocId, docType);
        if (typeInfo == null) {
            return false;
        }

        OpenDocumentInNewTab(typeInfo.DocFactoryId, new VarKey(globalDocId), documentContext, true, isSuppressSingleton);
        return true;
    }
    
    public async Task<bool> OpenDocumentInThisTab(IWorkspaceHolder holder, Guid globalDocId, DocumentType docType = DocumentType.Undefined,
        object documentContext = null, bool isSuppressSingleton = false)
    {
        var typeInfo = await EnsureDocTypeInfoAsync(globalDocId, docType);
        if (typeInfo == null) {
            return false;
        }

        OpenDocumentInThisTab(holder, typeInfo.DocFactoryId, new VarKey(globalDocId), documentContext, isSuppressSingleton);
        return true;
    }

    /// <summary>
    /// Returns false without showing anything when the type cannot be resolved; otherwise it awaits
    /// the overview dialog and then returns true.
    /// </summary>
    public async Task<bool> OpenDocumentInOverview(IModalService modalService, Guid globalDocId, DocumentType docType = DocumentType.Undefined,
        object documentContext = null, bool isSuppressSingleton = false)
    {
        var typeInfo = await EnsureDocTypeInfoAsync(globalDocId, docType);
        if (typeInfo == null) {
            return false;
        }

        await modalService.ShowOverviewAsync(new DocumentOverviewOptions {
            TargetGlobalDocId = globalDocId,
            TargetDocType = typeInfo.DocType,
            TargetDocumentContext = documentContext,
        });

        return true;
    }

    /// <summary>
    /// The database is asked only when no type was supplied. Returns null when the type stays
    /// Undefined or when the type table has no entry for it.
    /// </summary>
    public async Task<DocumentTypeInfo> EnsureDocTypeInfoAsync(Guid globalDocId, DocumentType docType = DocumentType.Undefined)
    {
        if (docType == DocumentType.Undefined) {
            docType = await _infr.DbService.GetDocumentTypeAsync(globalDocId);
        }

        if (docType != DocumentType.Undefined && DocumentTypeInfo.TryGetValue(docType, out var typeInfo)) {
            return typeInfo;
        }

        return null;
    }

    /// <summary>
    /// Blocking variant using the synchronous database call; the rules are the same as the async
    /// version.
    /// </summary>
    public DocumentTypeInfo EnsureDocTypeInfo(Guid globalDocId, DocumentType docType = DocumentType.Undefined)
    {
        if (docType == DocumentType.Undefined) {
            docType = _infr.DbService.GetDocumentType(globalDocId);
        }

        if (docType != DocumentType.Undefined && DocumentTypeInfo.TryGetValue(docType, out var typeInfo)) {
            return typeInfo;
        }

        return null;
    }

    /// <summary>
    /// Guid.Empty is rejected. A workspace already tagged with this global id in tabs, windows or
    /// the split is activated and gets the context; no new tab is opened. Otherwise the document is
    /// created with the global id, so later calls find the tab. An unresolvable type returns false.
    /// A factory the service cannot find throws ArgumentNullException.
    /// </summary>
    public async Task<bool> OpenDocumentWithGlobalDocId(Guid globalDocId, DocumentType docType = DocumentType.Undefined,
        IWorkspaceHolder holder = null, object documentContext = null)
    {
        if (globalDocId.Equals(Guid.Empty)) {
            return false;
        }

        IWorkspaceHolder foundHolder = null;
        IterateWorkspaces<ICanvasWorkspace>(true, true, true, (holderX, workspaceX) => {
            if (workspaceX.GlobalDocId != globalDocId) {
                return false;
            }

            foundHolder = holderX;
            return true;
        });

        if (foundHolder != null) {
            ActivateWorkspaceHolder(foundHolder);
            if (documentContext != null) {
                ((ICanvasWorkspace)foundHolder.Workspace).Bed?.ApplyCustomSettings(documentContext);
            }
            return true;
        }

        var typeInfo = await EnsureDocTypeInfoAsync(globalDocId, docType);
        if (typeInfo == null) {
            return false;
        }

        var factory = Infr.RegularDocFactoryService.FindFactory(typeInfo.DocFactoryId);
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));

        var docId = new VarKey(globalDocId);
        ShowDocumentHCore(holder, docId, documentContext,
            (_, _) => factory.MakeDocument<IDocument>(docId, documentContext), null, true, globalDocId);
        return true;
    }

    private async Task OpenScheme(DocumentOpenOptions options, Guid docId, SchemeContext context)
    {
        // Schemes are always opened with the Scheme document type, so no database type lookup is
        // needed.
        await TryOpenDocument(options, docId, DocumentType.Scheme, context);
    }
    
    /// <summary>
    /// The scheme number is first mapped to a document id; an empty id shows a "not found" toast
    /// and opens nothing.
    /// </summary>
    public async Task OpenScheme(DocumentOpenOptions options, int schemeId)
    {
        var schemeDataId = await Infr.DbService.FindDocumentIdBySchemeId(schemeId);
        if (schemeDataId == Guid.Empty) {
            _infr.ToastService.Show(null, "Не найдено подходящих схем");
            return;
        }
        
        await OpenScheme(options, schemeDataId, null);
    }
    
    /// <summary>
    /// The element id travels in the scheme context so the opened scheme can highlight that
    /// element.
    /// </summary>
    public async Task OpenScheme(DocumentOpenOptions options, int schemeId, int elementId)
    {
        var schemeDataId = await Infr.DbService.FindDocumentIdBySchemeId(schemeId);
        if (schemeDataId == Guid.Empty) {
            _infr.ToastService.Show(null, "Не найдено подходящих схем");
            return;
        }
        
        await OpenScheme(options, schemeDataId, new SchemeContext { ElementToHighlight = elementId });
    }

    /// <summary>
    /// The two decodes are checked one after the other; each that succeeds starts its own open, the
    /// first with the decoded element and the second with the substation.
    /// </summary>
    public async Task OpenScheme(DocumentOpenOptions options, Guid equipmentId)
    {
        // В случае неудачи пробуем собрать адрес целиком
        if (GuidUtil.TryDecodeCimEquipment(equipmentId, out var cimReg, out var cimKind)) {
            await OpenScheme(options, (int)cimReg, cimKind);
        }
        
        // В случае неудачи пробуем открыть схему по Регион+Подстанция
        if (GuidUtil.TryDecodeCimSubstation(equipmentId, out var cimRegSbst)) {
            await OpenScheme(options, (int)cimRegSbst);
        }
    }
    
    /// <summary>
    /// Finds a scheme containing the address, possibly after asking the user, and opens it with the
    /// address marked for highlighting.
    /// </summary>
    public async Task OpenScheme(DocumentOpenOptions options, TmAddr tmAddr)
    {
        if (tmAddr == null) {
            return;
        }

        var doc = await FindSchemeByTmAddr(tmAddr);
        if (doc == null) {
            return;
        }
        
        await OpenScheme(options, doc.Id, new SchemeContext {TmAddrToHighlight = tmAddr});
    }

    /// <summary>
    /// No match shows a toast and returns null; one match is used directly. Several matches open a
    /// selection dialog keyed by list position. Example: three schemes become keys 0, 1 and 2, and
    /// choosing 1 returns the second scheme. A cancelled dialog returns null.
    /// </summary>
    private async Task<DocumentDto> FindSchemeByTmAddr(TmAddr tmAddr)
    {
        var list = await Infr.DbService.GetSchemesByTmAddr(tmAddr);
        switch (list.Count)
        {
            case 0: {
                    _infr.ToastService.Show(null, "Не найдено подходящих схем");
                    return null;
                }

            case 1: {
                    return list.First();
                }

            default: {
                    var schemesDictionary = new Dictionary<int, string>();
                    list.ForEach((scheme, idx) => schemesDictionary.Add(idx, scheme.Name));
                    if (_infr.WindowModalService.TrySelect(
                            out var index,
                            new SelectDialogOptions {
                                Title = "Выбор схемы",
                                Content = "Список доступных схем:",
                                OkButtonContent = "Открыть схему",
                                Values = schemesDictionary
                            })) {
                        return list.ElementAtOrDefault(index);
                    }

                    break;
                }
        }

        return null;
    }

    /// <summary>
    /// When the current tab already shows the scheme for the decoded number, an equipment event is
    /// published on a background thread and no tab is opened. The extra windows are then checked
    /// the same way; the first match publishes and returns. Only when nothing matches is the scheme
    /// opened in a new tab. A substation id always opens a new tab.
    /// </summary>
    public async Task OpenSchemeInActiveOrNewTab(Guid equipmentId)
    {
        if (GuidUtil.TryDecodeCimEquipment(equipmentId, out var cimReg, out var cimKind)) {
            var isScheme = await CheckIfWorkspaceIsScheme(CurrentTabWorkspace, (int)cimReg);
            
            if (isScheme) {
                await _infr.EventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorCimEquipment {
                    EquipmentId = equipmentId
                });
            } else {
                foreach (var holder in GetExtraWindows()) {
                    isScheme = await CheckIfWorkspaceIsScheme(holder.Owner.Workspace, (int)cimReg);
                    if (isScheme) {
                        await _infr.EventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorCimEquipment {
                            EquipmentId = equipmentId
                        });
                        return;
                    }
                }
        
                await OpenScheme(DocumentOpenOptions.NewTab(), (int)cimReg, cimKind);
            }
        }
        else if (GuidUtil.TryDecodeCimSubstation(equipmentId, out var cimRegSbst)) {
            await OpenScheme(DocumentOpenOptions.NewTab(), (int)cimRegSbst);
        }
    }

    /// <summary>
    /// Counts as the scheme only when the workspace is a canvas whose bed is a Document from the
    /// scheme factory with a non-empty document id. The scheme number stored for that document is
    /// then compared with the given one. Any other workspace, including null, returns false without
    /// querying the database.
    /// </summary>
    private async Task<bool> CheckIfWorkspaceIsScheme(IWorkspace workspace, int schemeId)
    {
        if (workspace is ICanvasWorkspace cw) {
            if (cw.Bed is Document doc && doc.FactoryId.UInt32Value == FactoryIds.Scheme && doc.DocId.GuidValue != Guid.Empty) {
                return schemeId == await Infr.DbService.GetSchemeId(doc.DocId.GuidValue);
            }
        }

        return false;
    }

    public void OpenMapInNewOrExistingTab(Guid placemarkId)
    {
        // The same map key serves as both factory id and document id. An existing map tab is
        // reused and given the placemark to highlight.
        OpenDocumentInNewOrExistingTab(VarKeys.MapV2, VarKeys.MapV2, new MapV2Context {
            PlacemarkToHighlight = placemarkId
        });
    }
    
    /// <summary>
    /// A single address is wrapped in a one-item list; a null address opens nothing.
    /// </summary>
    public void OpenChartInNewTab(TmAddr tmAddr)
    {
        if (tmAddr == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.SimpleGraph, VarKey.Empty, new ChartContext {
            TmAddrList = new List<TmAddr> {tmAddr},
        });
    }

    public void OpenChartInNewTab(List<TmAddr> tmAddrList)
    {
        if (tmAddrList.IsNullOrEmpty()) {
            return;
        }

        // The caller's list is copied, so later changes to it do not reach the chart context.
        OpenDocumentInNewTab(VarKeys.SimpleGraph, VarKey.Empty, new ChartContext {
            TmAddrList = tmAddrList.ToList(),
        });
    }

    public void OpenChartInNewTab(List<TmAddr> tmAddrList, ChartTimeSpan chartTimeSpan, ChartSourceType chartSourceType)
    {
        if (tmAddrList.IsNullOrEmpty()) {
            return;
        }

        // Adds a relative time span and data source to the copied address list.
        OpenDocumentInNewTab(VarKeys.SimpleGraph, VarKey.Empty, new ChartContext {
            TmAddrList = tmAddrList.ToList(),
            ChartTimeSpan = chartTimeSpan,
            ChartSourceType = chartSourceType
        });
    }

    public void OpenChartInNewTab(List<TmAddr> tmAddrList, DateTime startTime, DateTime endTime, ChartSourceType chartSourceType)
    {
        if (tmAddrList.IsNullOrEmpty()) {
            return;
        }

        // Uses an explicit time range instead of a relative span.
        OpenDocumentInNewTab(VarKeys.SimpleGraph, VarKey.Empty, new ChartContext {
            TmAddrList = tmAddrList.ToList(),
            StartTime = startTime,
            EndTime = endTime,
            ChartSourceType = chartSourceType
        });
    }

    /// <summary>
    /// prepare runs for every alarm page already open anywhere. Only the first page found is
    /// focused and brought to the front. When none is open, a new page is created through IoC,
    /// prepared and shown next to the active tab. All work is synchronous, and a completed task is
    /// returned.
    /// </summary>
    public Task OpenAlarmPages(Action<IAlarmPage> prepare)
    {
        var isOpen = false;
        IterateRegularDocuments<IAlarmPage>((holder, workspace, context, page) => {
            prepare(page);
            // The first open page is brought to the front.
            if (!isOpen) {
                FocusedWorkspaceHolder = holder;
                workspace.ActivateExistedDocument(context.DocumentWithLocation);
                isOpen = true;
            }
        });

        if (!isOpen) {
            var page = _infr.MakeDocumentByIoC<IAlarmPage>();
            prepare(page);
            ShowDocumentH(null, page);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The report overloads share one pattern: empty input opens nothing, and a report document is
    /// chosen by specialty, possibly with the user picking one. The data then goes to a new tab
    /// through the report context.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmEvent> events, string reportName = null, string tabName = null)
    {
        if (events.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromEvents);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Events = events,
            TabName = tabName,
            ReportName = reportName
        });
    }

    /// <summary>
    /// Same pattern for union events; the list is placed in the context without copying.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmUnionEventProxy> unionEvents, string reportName = null, string tabName = null)
    {
        if (unionEvents.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromEvents);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            UnionEvents = unionEvents,
            TabName = tabName,
            ReportName = reportName
        });
    }
    
    /// <summary>
    /// Alerts use their own specialty; no tab name is passed on.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmAlert> alerts, string reportName = null)
    {
        if (alerts.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromAlerts);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Alerts = alerts,
            ReportName = reportName
        });
    }

    /// <summary>
    /// Statuses carry no report or tab name.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmStatus> statuses)
    {
        if (statuses.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromStatuses);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Statuses = statuses,
        });
    }

    /// <summary>
    /// An empty form id opens nothing; the form id travels in the context Id field.
    /// </summary>
    public async Task OpenSwitchFormReportInNewTab(Guid formId)
    {
        if (formId == Guid.Empty) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromSwitchForm);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Id = formId,
        });
    }

    /// <summary>
    /// Analogs use their own specialty and carry no names.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmAnalog> analogs)
    {
        if (analogs.IsNullOrEmpty()) {
            return;
        }
        
        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromAnalogs);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Analogs = analogs,
        });
    }

    /// <summary>
    /// Placards follow the same pattern, with optional report and tab names.
    /// </summary>
    public async Task OpenReportInNewTab(List<Placard> placards, string reportName = null, string tabName = null)
    {
        if (placards.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromPlacards);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            Placards = placards,
            TabName = tabName,
            ReportName = reportName
        });
    }

    /// <summary>
    /// Journal records follow the same pattern, with optional report and tab names.
    /// </summary>
    public async Task OpenReportInNewTab(List<OperjRecordDto> operjRecords, string reportName = null, string tabName = null)
    {
        if (operjRecords.IsNullOrEmpty()) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromOperJournal);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            OperjRecords = operjRecords,
            TabName = tabName,
            ReportName = reportName
        });
    }

    /// <summary>
    /// A single address selects a report built for one parameter and is wrapped into a one-item
    /// list.
    /// </summary>
    public async Task OpenReportInNewTab(TmAddr tmAddr)
    {
        if (tmAddr == null) {
            return;
        }
        
        var documentDto = await GetReportBySpecialty(ReportSpecialty.HasSingleParameter);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            TmAddrList = new List<TmAddr> {tmAddr},
        });
    }
    
    /// <summary>
    /// Several addresses select a report built for multiple parameters, and the list is passed as
    /// is, without a copy.
    /// </summary>
    public async Task OpenReportInNewTab(List<TmAddr> tmAddrList)
    {
        if (tmAddrList.IsNullOrEmpty()) {
            return;
        }
        
        var documentDto = await GetReportBySpecialty(ReportSpecialty.HasMultipleParameters);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            TmAddrList = tmAddrList,
        });
    }
    
    /// <summary>
    /// A null control result opens nothing.
    /// </summary>
    public async Task OpenReportInNewTab(FrequencyControlResult controlResult)
    {
        if (controlResult == null) {
            return;
        }

        var documentDto = await GetReportBySpecialty(ReportSpecialty.FromFrequencyContol);
        if (documentDto == null) {
            return;
        }

        OpenDocumentInNewTab(VarKeys.Report, new VarKey(documentDto.Id), new ReportContext {
            ControlResult = controlResult,
        });
    }

    /// <summary>
    /// Same selection logic as FindSchemeByTmAddr: no report shows a toast, one report is used
    /// directly, and several lead to a selection dialog keyed by list position. Cancelling returns
    /// null, so the caller opens nothing.
    /// </summary>
    private async Task<DocumentDto> GetReportBySpecialty(ReportSpecialty specialty)
    {
        var list = await Infr.DbService.GetReportsBySpecialty(specialty);
        switch (list.Count)
        {
            case 0: {
                _infr.ToastService.Show(null, "Не найдено подходящих отчетов");
                return null;
            }

            case 1: {
                return list.First();
            }

            default: {
                var reportsDictionary = new Dictionary<int, string>();
                list.ForEach((report, idx) => reportsDictionary.Add(idx, report.Name));
                if (_infr.WindowModalService.TrySelect(
                        out var index,
                        new SelectDialogOptions {
                            Title = "Выбор отчета",
                            Content = "Список доступных отчетов:",
                            OkButtonContent = "Открыть отчет",
                            Values = reportsDictionary
                        })) {
                    return list.ElementAtOrDefault(index);
                }

                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds an archive filter for ten minutes on each side of the given time; for example, 12:00
    /// gives 11:50 to 12:10. A null time opens nothing. The three address-based contexts need an
    /// address: without one they show an error toast and open no tab. Status-class and unhandled
    /// contexts keep only the time range. The resulting tab runs its query at once.
    /// </summary>
    public void OpenEventsArchiveInNewTab(DateTime? time, NearestEventsContext context, TmAddr tmAddr = null, int tmClassId = default)
    {
        if (time == null) {
            return;
        }

        var filter = new TmEventFilter(time.Value.AddMinutes(-10), time.Value.AddMinutes(10));

        switch (context)
        {
            case NearestEventsContext.SameAddr: {
                if (tmAddr == null) {
                    _infr.ToastService.ShowError(null, "Отсутствует адрес события", true);
                    return;
                }
                
                filter.AddTmAddr(tmAddr);
                break;
            }
                
            case NearestEventsContext.SameChannel: {
                if (tmAddr == null) {
                    _infr.ToastService.ShowError(null, "Отсутствует адрес события", true);
                    return;
                }
                
                filter.EnsureChannelAndRtuCollection();
                // Adds the channel with a null RTU set, while the channel-and-RTU case below adds
                // a set holding the one RTU number.
                filter.ChannelAndRtuCollection.Add(tmAddr.Ch, null);
                break;
            }
                
            case NearestEventsContext.SameChannelAndRtu: {
                if (tmAddr == null) {
                    _infr.ToastService.ShowError(null, "Отсутствует адрес события", true);
                    return;
                }

                filter.EnsureChannelAndRtuCollection();
                filter.ChannelAndRtuCollection.Add(tmAddr.Ch, new HashSet<int> {tmAddr.Rtu});
                break;
            }
                
            case NearestEventsContext.SameStatusClass: {
                filter.EnsureTmStatusClassIdList();
                // Uses the class id argument, which is 0 when the caller does not pass one.
                filter.TmStatusClassIdList.Add(tmClassId);
                break;
            }
                
            default: {
                break;
            }
        }

        OpenDocumentInNewTab(VarKeys.EventsArchive, VarKey.Empty, new EventsFilterDocumentContext {
            Filter = filter,
            ExecuteQuery = true
        });
    }

    public void OpenEventsArchiveInNewTab(TmAddr tmAddr)
    {
        if (tmAddr == null) {
            return;
        }

        // Opens the archive with the helper's default filter for this address; ExecuteQuery is
        // false, so the query does not start by itself.
        var filter = TmEventFilterHelper.CreateDefaultFilterWithTmAddr(tmAddr);
        OpenDocumentInNewTab(VarKeys.EventsArchive, VarKey.Empty, new EventsFilterDocumentContext {
            Filter = filter,
            ExecuteQuery = false
        });
    }

    public void OpenEventsArchiveInNewTab(IReadOnlyCollection<TmAddr> tmAddrList)
    {
        if (tmAddrList.IsNullOrEmpty()) {
            return;
        }

        // Starts from the default filter and adds every address; the query is likewise not run
        // automatically.
        var filter = TmEventFilterHelper.CreateDefaultFilter();
        filter.AddTmAddrRange(tmAddrList);
        
        OpenDocumentInNewTab(VarKeys.EventsArchive, VarKey.Empty, new EventsFilterDocumentContext {
            Filter = filter,
            ExecuteQuery = false
        });
    }

    public bool IsAlternativeModifierOn()
    {
        // True while Control or Shift is held at the time of the call.
        return Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
    }

    public bool IsSuppressSingleton()
    {
        // Alt held at call time signals that the singleton path should be bypassed.
        return Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
    }

    public IOverlayDocument AddOverlay(
        ICanvasWorkspace workspace,
        VarKey factoryId,
        Type iocType = null,
        VarKey docId = null,
        Action<IOverlayDocument> proceedOverlay = null,
        bool inputAllowed = true
    )
    {
        // The overlay overloads never take a document context; null is passed to the factory in
        // each case.
        object documentContext = null;
        return AddOverlayCore(workspace, docId, documentContext, (_, _) => _infr.MakeOverlay(factoryId, iocType, docId, documentContext),
            proceedOverlay, inputAllowed);
    }

    /// <summary>
    /// The generic type serves as the IoC type, and factoryId may be null.
    /// </summary>
    public T AddOverlay<T>(
        ICanvasWorkspace workspace,
        VarKey factoryId = null,
        VarKey docId = null,
        Action<T> proceedOverlay = null,
        bool inputAllowed = true
    ) where T : class, IOverlayDocument
    {
        object documentContext = null;
        return AddOverlayCore(workspace, docId, documentContext, (_, _) => _infr.MakeOverlay<T>(factoryId, typeof(T), docId, documentContext),
            proceedOverlay, inputAllowed);
    }

    public T AddOverlay<T>(
        ICanvasWorkspace workspace,
        VarKey factoryId,
        Type iocType,
        VarKey docId = null,
        Action<T> proceedOverlay = null,
        bool inputAllowed = true
    ) where T : class, IOverlayDocument
    {
        object documentContext = null;
        return AddOverlayCore(workspace, docId, documentContext, (_, _) => _infr.MakeOverlay<T>(factoryId, iocType, docId, documentContext),
            proceedOverlay, inputAllowed);
    }

    public IOverlayDocument AddOverlay(
        ICanvasWorkspace workspace,
        IDocFactory factory,
        VarKey docId = null,
        Action<IOverlayDocument> proceedOverlay = null,
        bool inputAllowed = true
    )
    {
        // The factory result is cast to IOverlayDocument, so a factory making some other document
        // type throws InvalidCastException.
        ArgumentNullException.ThrowIfNull(factory, nameof(IDocFactory));
        object documentContext = null;
        return AddOverlayCore(workspace, docId, documentContext,
            (_, _) => (IOverlayDocument)factory.MakeDocument(docId, documentContext), proceedOverlay, inputAllowed);
    }

    /// <summary>
    /// The workspace must already sit in a holder; otherwise ArgumentNullException is thrown before
    /// the overlay is created. The overlay is created, adjusted by the caller, and added with the
    /// link type for all documents.
    /// </summary>
    public T AddOverlayCore<T>(ICanvasWorkspace workspace, VarKey docId, object documentContext,
        Func<VarKey, object, T> createOverlay, Action<T> proceedOverlay, bool inputAllowed) where T : class, IOverlayDocument
    {
        var holder = workspace.TryGetWorkspaceHolder();
        ArgumentNullException.ThrowIfNull(holder, nameof(IWorkspaceHolder));

        var overlay = createOverlay(docId, documentContext);
        proceedOverlay?.Invoke(overlay);

        AddOverlayPrivate(holder, workspace, overlay, WidgetLinkType.ToScreenPointForAllDocuments);
        return overlay;
    }

    /// <summary>
    /// Adds an already built overlay with a caller-chosen link type, under the same holder
    /// requirement.
    /// </summary>
    public void AddOverlay(ICanvasWorkspace workspace, IOverlayDocument overlay, WidgetLinkType linkType = WidgetLinkType.ToScreenPointForAllDocuments)
    {
        var holder = workspace.TryGetWorkspaceHolder();
        ArgumentNullException.ThrowIfNull(holder, nameof(IWorkspaceHolder));

        AddOverlayPrivate(holder, workspace, overlay, linkType);
    }

    private void AddOverlayPrivate(IWorkspaceHolder holder, ICanvasWorkspace workspace, IOverlayDocument overlay, WidgetLinkType linkType)
    {
        // A bed of the empty class overrides the requested link type with the temporary one. A
        // missing bed counts as not empty and keeps the requested link type.
        if (workspace.Bed?.IsEmptyClass ?? false) {
            // Если первоначально вьюпорт без единого документа - перезаписываем таску на упрощенный вариант
            // Хачок, но больше решения не нашел
            linkType = WidgetLinkType.ToScreenPointTemporary;
        }

        overlay.LinkType = linkType;
        ActivateOverlayPrivate(holder, workspace, overlay);
    }

    /// <summary>
    /// The holder is activated before the overlay so that the overlay appears in a visible
    /// workspace.
    /// </summary>
    private void ActivateOverlayPrivate(IWorkspaceHolder holder, ICanvasWorkspace workspace, IOverlayDocument overlay)
    {
        ActivateWorkspaceHolder(holder);
        workspace.ActivateOverlay(overlay);
    }

    /// <summary>
    /// Tile overloads mirror the overlay ones: no document context, with creation through the
    /// infrastructure or a factory.
    /// </summary>
    public ITileDocument AddTile(
        ITilesWorkspace workspace,
        VarKey factoryId,
        Type iocType = null,
        VarKey docId = null,
        Action<ITileDocument> proceedTile = null
    )
    {
        object documentContext = null;
        return AddTileCore(workspace, docId, documentContext, (_, _) => _infr.MakeTileDocument(factoryId, iocType, docId, documentContext), proceedTile);
    }

    public T AddTile<T>(
        ITilesWorkspace workspace,
        VarKey factoryId = null,
        VarKey docId = null,
        Action<T> proceedTile = null
    ) where T : class, ITileDocument
    {
        object documentContext = null;
        return AddTileCore(workspace, docId, documentContext, (_, _) => _infr.MakeTileDocument<T>(factoryId, typeof(T), docId, documentContext), proceedTile);
    }

    public T AddTile<T>(
        ITilesWorkspace workspace,
        VarKey factoryId,
        Type iocType,
        VarKey docId = null,
        Action<T> proceedTile = null
    ) where T : class, ITileDocument
    {
        object documentContext = null;
        return AddTileCore(workspace, docId, documentContext, (_, _) => _infr.MakeTileDocument<T>(factoryId, iocType, docId, documentContext), proceedTile);
    }

    public ITileDocument AddTile(
        ITilesWorkspace workspace,
        IDocFactory factory,
        VarKey docId = null,
        Action<ITileDocument> proceedTile = null
    )
    {
        ArgumentNullException.ThrowIfNull(factory, nameof(IDocFactory));
        object documentContext = null;
        // The factory result is cast to ITileDocument, so a factory making a different document
        // type throws InvalidCastException.
        return AddTileCore(workspace, docId, documentContext, (_, _) => (ITileDocument)factory.MakeDocument(docId, documentContext), proceedTile);
    }

    /// <summary>
    /// Requires the tiles workspace to belong to a holder. The holder is activated before the tile
    /// is added, and the tile is returned to the caller.
    /// </summary>
    public T AddTileCore<T>(ITilesWorkspace workspace, VarKey docId, object documentContext,
        Func<VarKey, object, T> createTile, Action<T> proceedTile) where T : class, ITileDocument
    {
        var holder = workspace.TryGetWorkspaceHolder();
        ArgumentNullException.ThrowIfNull(holder, nameof(IWorkspaceHolder));

        var tile = createTile(docId, documentContext);
        proceedTile?.Invoke(tile);

        ActivateWorkspaceHolder(holder);
        workspace.AddTile(tile);
        return tile;
    }

    #endregion

    #region LoadDocuments: API for extensions workspaces from outside

    /// <summary>
    /// Lazy enumerator over the live container collections in the order tabs, windows, split. The
    /// split contributes at most its single holder and only when it has one.
    /// </summary>
    public IEnumerator<IWorkspaceHolder> GetWorkspaceHolderEnumerator(bool withTabs, bool withWins, bool withSplit)
    {
        if (withTabs) {
            foreach (var holder in _tabContainer.Items) {
                yield return holder;
            }
        }

        if (withWins) {
            foreach (var holder in _winContainer.Items) {
                yield return holder;
            }
        }

        if (withSplit) {
            if (SplitManager.WorkspaceHolder != null) {
                yield return SplitManager.WorkspaceHolder;
            }
        }
    }

    /// <summary>
    /// Stops at the first holder for which the action returns true and reports whether that
    /// happened.
    /// </summary>
    public bool IterateWorkspaceHolders(bool withTabs, bool withWins, bool withSplit, Func<IWorkspaceHolder, bool> action)
    {
        var enumerator = GetWorkspaceHolderEnumerator(withTabs, withWins, withSplit);
        if (enumerator == null) {
            return false;
        }

        while (enumerator.MoveNext()) {
            if (action(enumerator.Current)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Visits only holders whose workspace is a T; null holders and other workspace types are
    /// skipped. The result is true when some action returned true.
    /// </summary>
    public bool IterateWorkspaces<T>(bool withTabs, bool withWins, bool withSplit, Func<IWorkspaceHolder, T, bool> action) where T : class, IWorkspace
    {
        var enumerator = GetWorkspaceHolderEnumerator(withTabs, withWins, withSplit);
        if (enumerator == null) {
            return false;
        }

        while (enumerator.MoveNext()) {
            var holder = enumerator.Current;
            if (holder?.Workspace is T workspace) {
                if (action(holder, workspace)) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Covers only tabs and windows, never the split, and passes every holder to the callback
    /// without type filtering.
    /// </summary>
    public bool IterateWorkspaceHoldersXxx(bool withTabs, bool withWins, Func<IWorkspaceHolder, bool> callback)
    {
        if (withTabs) {
            foreach (var holder in _tabContainer.Items) {
                if (callback(holder)) {
                    return true;
                }
            }
        }

        if (withWins) {
            foreach (var holder in _winContainer.Items) {
                if (callback(holder)) {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Like IterateWorkspaces but limited to tabs and windows.
    /// </summary>
    public bool IterateWorkspacesXxx<T>(bool withTabs, bool withWins, Func<IWorkspaceHolder, T, bool> callback) where T : class, IWorkspace
    {
        if (withTabs) {
            foreach (var holder in _tabContainer.Items) {
                if (holder.Workspace is T ws) {
                    if (callback(holder, ws)) {
                        return true;
                    }
                }
            }
        }

        if (withWins) {
            foreach (var holder in _winContainer.Items) {
                if (holder.Workspace is T ws) {
                    if (callback(holder, ws)) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Matches by reference across tabs, windows and the split. Activation goes through
    /// FocusedWorkspaceHolder, so a workspace in a window or the split is found but not made the
    /// current tab.
    /// </summary>
    public bool ContainsWorkspace(IWorkspace workspace, bool toActivate)
    {
        return IterateWorkspaces<IWorkspace>(true, true, true, (holder, workspaceX) => {
            if (workspaceX == workspace) {
                if (toActivate) {
                    FocusedWorkspaceHolder = holder;
                }

                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// Returns the first workspace of type T for which IsTrue with the given id holds, optionally
    /// activating its holder. The out value is null when there is no match.
    /// </summary>
    public bool TryFindWorkspace<T>(Guid? workspaceId, out T workspace, bool toActivate) where T : class, IWorkspace
    {
        T result = null;
        IterateWorkspaces<T>(true, true, true, (holder, workspaceX) => {
            if (!workspaceX.IsTrue(workspaceId)) {
                return false;
            }

            if (toActivate) {
                FocusedWorkspaceHolder = holder;
            }

            result = workspaceX;
            return true;
        });

        workspace = result;
        return workspace != null;
    }

    public T FindWorkspace<T>(Guid? workspaceId, bool toActivate) where T : class, IWorkspace
    {
        // Wraps TryFindWorkspace and turns a failed search into null.
        if (!TryFindWorkspace<T>(workspaceId, out var workspace, toActivate)) {
            return null;
        }

        return workspace;
    }

    public IWorkspace FindWorkspace(Guid? workspaceId, bool toActivate)
    {
        // Type inference from the out variable runs the generic search with IWorkspace.
        if (!TryFindWorkspace(workspaceId, out IWorkspace workspace, toActivate)) {
            return null;
        }

        return workspace;
    }

    /// <summary>
    /// Перебираем существующие документы (холдеры, вьюпорты, документы) для повторного обновления элементов (схем) 
    /// </summary>
    public void IterateRegularDocuments<T>(Action<IWorkspaceHolder, IWorkspace, DocumentIterationContext, T> callback) where T : class, IDocument
    {
        // Starts with a fresh iteration context, so any cancellation applies only to this pass.
        IterateRegularDocuments(new DocumentIterationContext(), callback);
    }

    /// <summary>
    /// Every workspace in tabs, windows and the split is asked to list its regular documents of
    /// type T. The same context is handed to each callback, and after each workspace the loop stops
    /// once WasCancelled has been set.
    /// </summary>
    public void IterateRegularDocuments<T>(DocumentIterationContext context, Action<IWorkspaceHolder, IWorkspace, DocumentIterationContext, T> callback)
        where T : class, IDocument
    {
        IterateWorkspaces<IWorkspace>(true, true, true, (holder, workspace) => {
            workspace.IterateRegularDocuments<T>(context, (c, doc) => callback(holder, workspace, context, doc));
            return context.WasCancelled;
        });
    }

    /// <summary>
    /// Returns true when some shown document is the same reference as the given one. With
    /// toActivate, the matching holder is focused and the document is brought forward inside its
    /// workspace.
    /// </summary>
    public bool ContainsDocument(IDocument document, bool toActivate)
    {
        var context = new DocumentIterationContext();
        IterateRegularDocuments<IDocument>((holder, workspaceX, ctx, docX) => {
            if (docX == document) {
                if (toActivate) {
                    FocusedWorkspaceHolder = holder;
                    workspaceX.ActivateExistedDocument(ctx.DocumentWithLocation);
                }

                context.WasCancelled = true;
            }
        });

        return context.WasCancelled;
    }

    #endregion

    #region JournalTab: Functions on outside

    public void OrderCheckTabHeaders()
    {
        // Does nothing before the view has loaded.
        _shellView?.OrderCheckTabHeaders();
    }

    public void ClearTabItems()
    {
        // Delegates to the tab container; removals made through it reach OnWorkspaceHolderRemoved
        // like any other removal.
        _tabContainer.ClearItems();
    }

    public void ClearTabItemsButItem(IWorkspaceHolder butItem)
    {
        // Keeps the given tab and clears the others through the container.
        _tabContainer.ClearItemsButItem(butItem);
    }

    public void ClearTabItemsOnRight(IWorkspaceHolder borderItem)
    {
        // Clears the tabs to the right of the given border tab through the container.
        _tabContainer.ClearItemsOnRight(borderItem);
    }

    public void ClearSplitItems()
    {
        // The split holds one holder at most, so clearing it means closing the split.
        SplitManager.Close();
    }

    public void ClearWinItems()
    {
        _winContainer.ClearItems();
    }

    public void CloseExtraWindows()
    {
        // Clears every extra window and then brings the main window forward unconditionally,
        // unlike the single-window close below.
        _winContainer.ClearItems();
        BringToFrontMainWindow();
    }
    
    /// <summary>
    /// A null controller returns false. Otherwise the window is closed through its controller, the
    /// main window is brought forward once no extra windows remain, and the controller's result is
    /// returned.
    /// </summary>
    public async Task<bool> CloseExtraWindowAsync(IExtraWindowController windowController)
    {
        if (windowController == null) {
            return false;
        }
        
        var result = await windowController.CloseAsync(true);

        if (!ExistsExtraWindows()) {
            BringToFrontMainWindow();
        }

        return result;
    }

    public IEnumerable<IExtraWindowController> GetExtraWindows()
    {
        return _winContainer.GetWindows();
    }

    public bool ExistsExtraWindows()
    {
        return _winContainer.Items.Count > 0;
    }

    public void BringToFrontMainWindow()
    {
        // Does nothing when the application has no main window.
        Application.Current.MainWindow?.Activate();
    }

    public void RedrawSplitLayout()
    {
        // Unlike the other view calls, this one is not null-conditional, so it must only be called
        // after the view has loaded.
        _shellView.RedrawSplitLayout();
    }

    #endregion
}

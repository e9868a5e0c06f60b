/*
 * Shows the live event list of one event monitor, chosen by the document id, in a grid, and offers
 * acknowledge, remove, open and tag-blocking actions on its entries. On first polling activation
 * the monitor is looked up by DocId, grid layout settings are loaded, and a handler is attached to
 * the monitor's CollectionChanged. Each poll then replaces Items with the monitor's full list and
 * re-evaluates the quick importance filter. Add, remove and reset notifications from the monitor
 * update Items between polls, and both paths take the same lock object. The four importance
 * checkboxes in ShowEventsByImportance drive one grid filter descriptor, and the per-importance
 * counts are recomputed whenever ApplyItems rebuilds or clears the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Belbeno.Oik.Modules.Events.Documents.LiveEvents
{
    #region [.export.]
    // Registers the class as a document factory with id 304. With NonShared creation, MEF builds a
    // new instance for each import, so every opened monitor tab has its own state, lock and
    // filter.
    [RegularDocument(
        FactoryId = 304,
        FactoryName = "Монитор событий [ID]", 
        IconKey = "|TabEventsMonitor",
        DocumentType = typeof(ILiveEventsDocument))]
    [Export(typeof(ILiveEventsDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    #endregion
    public sealed class LiveEventsVm : DocumentEh, ILiveEventsDocument
    {
        #region Constructors

        /// <summary>
        /// User settings are loaded before the grid tools are built, and the checkboxes start with
        /// every importance shown. Both GridToolsVm instances are later set up on the same grid
        /// with the same settings id.
        /// </summary>
        [ImportingConstructor]
        public LiveEventsVm(IInfrastructure infr, IShell shell, IOikDataApi api, IMqService mqService, ITmEventBroker tmEventBroker)
        {
            _infr = infr;
            _shell = shell;
            _api = api;
            _mqService = mqService;
            _tmEventBroker = tmEventBroker;

            DisplayName = "Монитор событий";

            LoadUserSettings();

            GridToolsVm = new GridToolsVm(_infr, true, true);
            GridToolsVm2 = new GridToolsVm(_infr, true, true);

            ClearQuickFilter();
        }

        /// <summary>
        /// Marks all importance levels as shown and resets the stored filter to its default, which
        /// IsEmpty treats as no restriction. It runs from the constructor and when the grid's
        /// filter collection is reset from outside this class.
        /// </summary>
        private void ClearQuickFilter()
        {
            for (int Imp = 0; Imp < ShowEventsByImportance.Length; Imp++)
                ShowEventsByImportance[Imp] = true;
            NotifyOfPropertyChange(() => ShowEventsByImportance);
            _quickFilter = default;
        }

        /// <summary>
        /// Copies the auto-scroll and ask-for-block-reason flags from the user settings. The
        /// setters are private, so these values change only here.
        /// </summary>
        private void LoadUserSettings()
        {
            var userSettings = _infr.DataContext.GetUserSettings();
            IsAutoScroll = userSettings.AlertsEventsAutoScroll;
            AskForTmTagEventsBlockReason = userSettings.AlertsAskForTmTagBlockReason;
        }

        #endregion

        #region Infrastructure

        private readonly IInfrastructure _infr;
        public GridToolsVm GridToolsVm { get; }
        public GridToolsVm GridToolsVm2 { get; }

        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private readonly IMqService _mqService;
        private readonly ITmEventBroker _tmEventBroker;
        private ILiveEventsDocumentView _view;

        private ITmEventMonitor _eventMonitor;
        /// <summary>
        /// Deletion counts as banned while no monitor has been resolved yet.
        /// </summary>
        public bool IsDeleteBan => _eventMonitor?.DeleteBan ?? true;
        private bool _isAutoScroll;
        private bool _askForTmTagEventsBlockReason;

        public bool IsAutoScroll
        {
            get => _isAutoScroll;
            private set
            {
                if (_isAutoScroll == value)
                    return;
                _isAutoScroll = value;
                OnPropertyChanged("IsAutoScroll");
            }
        }

        public bool AskForTmTagEventsBlockReason
        {
            get => _askForTmTagEventsBlockReason;
            private set
            {
                if (_askForTmTagEventsBlockReason == value)
                    return;
                _askForTmTagEventsBlockReason = value;
                OnPropertyChanged("AskForTmTagEventsBlockReason");
            }
        }

        #endregion

        #region Polling

        /// <summary>
        /// Polling takes its timing and context from these base-class overrides. MainIteration runs
        /// once per polling cycle and uses the connection.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.NextTimeOnlyNow;

        protected override int UpdateInterval => 1000;

        protected override ExecutionContextType PollingContextType => ExecutionContextType.List;

        protected override bool PollingUsesConnection => true;

        #endregion

        #region Items, filtering

        /// <summary>
        /// Replaced as a whole on every poll by ApplyItems, and changed in between by the monitor's
        /// CollectionChanged handler.
        /// </summary>
        public BindableCollection<TmUnionEventProxy> Items { get; } = new BindableCollection<TmUnionEventProxy>();

        /// <summary>
        /// Both the polling path (ApplyItems) and the monitor's collection-change handler lock this
        /// object. The Reset branch calls ApplyItems while it already holds the lock, which works
        /// because C# locks are re-entrant on the same thread.
        /// </summary>
        private readonly object _itemsSynchronizer = new object();

        /// <summary>
        /// Index is the event importance 0..3. UpdateTools indexes both arrays with
        /// item.Importance, so an importance outside 0..3 would throw there.
        /// </summary>
        public bool[] ShowEventsByImportance { get; } = new bool[4];
        public int[] EventsCountByImportance { get; } = new int[4];

        /// <summary>
        /// Holds the importance restriction chosen by the checkboxes. Equality compares only
        /// Importances, which lets ProceedQuickFilter skip re-filtering when nothing changed.
        /// </summary>
        private struct QuickFilter
        {
            /// <summary> NoValue = весь диапазон допустимых значений </summary>
            public TmEventImportances Importances;

            public bool IsEmpty()
            {
                return Importances == TmEventImportances.NoValue;
            }

            public static bool operator ==(QuickFilter item1, QuickFilter item2) => item1.Importances == item2.Importances;
            public static bool operator !=(QuickFilter item1, QuickFilter item2) => !(item1 == item2);
            public static bool Equals(QuickFilter item1, QuickFilter item2) => item1 == item2;

            public override bool Equals(object other)
            {
                if (other is QuickFilter qf2)
                    return Equals(this, qf2);
                return false;
            }

            /// <summary>
            /// Builds the text that OpenReportAll puts into the report title. For example, with two
            /// importance flags set it yields "(Важн. = \"A\" ИЛИ = \"B\")", where A and B are the
            /// enum descriptions. An empty filter yields an empty string.
            /// </summary>
            public override string ToString()
            {
                if (IsEmpty())
                    return string.Empty;
                var importances = Importances;
                IEnumerable<string> importanceDescriptions =
                    Enum.GetValues(typeof(TmEventImportances)).Cast<TmEventImportances>()
                        .Where(imp => imp > TmEventImportances.NoValue && importances.HasFlag(imp))
                        .Select(imp => $"= \"{EnumExtensions.GetDescription(imp)}\"");
                return $"(Важн. {string.Join(" ИЛИ ", importanceDescriptions)})";
            }
        }

        private QuickFilter _quickFilter;

        /// <summary>
        /// One descriptor instance is created once and then added, removed or re-added. Its
        /// expression reads _quickFilter when it is evaluated, so it never needs rebuilding.
        /// </summary>
        private Telerik.Windows.Data.FilterDescriptorBase _quickFilterDescriptor;
        private Telerik.Windows.Data.CompositeFilterDescriptorCollection _filterCollection;

        /// <summary> Если идёт процесс устаноки фильтра из этого класса, то игнорируем событие (чтобы не было ложного сброса) </summary>
        private bool _inSetViewFilter;
        
        #endregion

        #region Base overrides

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();

            // Makes LiveEventsView the view used for this view model.
            OverrideViewType(typeof(LiveEventsView));
        }

        /// <summary>
        /// Before polling resolves _eventMonitor, the name is looked up through the broker by
        /// DocId. If no id or no monitor is available, the default title is kept.
        /// </summary>
        private void RefreshDisplayName()
        {
            string displayName = "Монитор событий";
            if (!VarKey.IsNull(DocId))
            {
                var monitor  = _eventMonitor ?? _tmEventBroker.FindMonitor<ITmEventMonitor>(DocId.AsString());
                if (monitor != null)
                    displayName = monitor.Name;
            }

            DisplayName = displayName;
        }

        /// <summary>
        /// The document id can be set only while it is still null, so a tab stays bound to the
        /// monitor it was opened for.
        /// </summary>
        protected override bool CanChangeDocIdPreview(VarKey newId, object documentContext)
        {
            return VarKey.IsNull(DocId);
        }

        protected override void OnDocIdChanged(VarKey oldId, VarKey newId)
        {
            base.OnDocIdChanged(oldId, newId);
            RefreshDisplayName();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            _view = view as ILiveEventsDocumentView;
        }

        /// <summary>
        /// Returns the view captured in OnViewLoaded once it is loaded, so callers get the same
        /// view instance.
        /// </summary>
        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        /// <summary>
        /// On the first activation, a missing DocId or unknown monitor throws, so later code can
        /// rely on _eventMonitor being set. The Can* properties are re-raised because they depend
        /// on the monitor. Grid settings are loaded and the tools are set up only if the view
        /// already exists. The handler is attached on every activation and detached in
        /// OnPollingDeactivatedBeg, so they stay paired.
        /// </summary>
        protected override void OnPollingActivatedBeg(bool isFirst)
        {
            if (isFirst)
            {
                if (VarKey.IsNull(DocId))
                    Throws.Error();

                var monitorId = DocId.AsString();
                var monitor = _tmEventBroker.FindMonitor<ITmEventMonitor>(monitorId);
                if (monitor == null)
                    Throws.Error("Монитор событий не найден, ID=" + monitorId);
                _eventMonitor = monitor;
                RefreshDisplayName();

                NotifyOfPropertyChange(() => CanAckAll);

                NotifyOfPropertyChange(()=> CanRemoveAllAcked);

                if (_view != null)
                {
                    var settingsId = DbService.GetIdForLiveEventsGridSettings(monitorId);
                    if (_infr.DataContext.UiItemCollection.TryGetValue(settingsId, out var setRec))
                        GridViewHelper.LoadFromXml(_view.GridViewElement, setRec.Xml1);

                    GridToolsVm.Setup(_view.GridViewElement, settingsId);
                    GridToolsVm2.Setup(_view.GridViewElement, settingsId);
                }
            }

            var monitor2 = _eventMonitor;

            if (monitor2 == null)
                return;

            monitor2.CollectionChanged += EventMonitorCollectionChanged;
        }

        /// <summary>
        /// Stop checks sit between the fetch, the apply and the filter steps, so a stopped or
        /// replaced executor does not touch Items or the grid. _eventMonitor is set here because
        /// OnPollingActivatedBeg threw otherwise.
        /// </summary>
        protected override Task MainIteration(object executorIdentity, CancellationToken stopToken)
        {
            if (IsPollingNeedStop(executorIdentity, stopToken))
                return Task.CompletedTask;
            // ReSharper disable once PossibleNullReferenceException
            var items = _eventMonitor.GetItems();
            if (IsPollingNeedStop(executorIdentity, stopToken))
                return Task.CompletedTask;

            ApplyItems(items);

            if (IsPollingNeedStop(executorIdentity, stopToken))
                return Task.CompletedTask;

            OnIterationEnd();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after every poll, so checkbox changes reach the grid filter within one polling
        /// cycle.
        /// </summary>
        private void OnIterationEnd()
        {
            ProceedQuickFilter();
        }

        /// <summary>
        /// Detaches the handler attached in OnPollingActivatedBeg, so a deactivated document does
        /// not receive live changes.
        /// </summary>
        protected override void OnPollingDeactivatedBeg(bool isLast)
        {
            var monitor = _eventMonitor;

            if (monitor == null)
                return;
            
            monitor.CollectionChanged -= EventMonitorCollectionChanged;
        }

        /// <summary>
        /// Runs whenever the monitor changes its collection, and takes the items lock for the whole
        /// switch.
        /// </summary>
        private void EventMonitorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_itemsSynchronizer)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // In this mode, added events are not appended here. They appear at the
                        // next poll, when ApplyItems replaces the whole list, and only the scroll
                        // to the current last item happens now.
                        if (CoreVars.IsLiveEventsOptimization && Feature.IsDevOrTest)
                        {
                            if (IsAutoScroll)
                            {
                                var lastEvent = Items.LastOrDefault();
                                _view?.ScrollTo(lastEvent);
                            }
                        }
                        else
                        {
                            OnSourceItemsAdded(e.NewItems.OfType<TmUnionEventProxy>());
                        }

                        break;
                    // Each removed proxy is removed from Items one by one.
                    case NotifyCollectionChangedAction.Remove:
                        e.OldItems.OfType<TmUnionEventProxy>().Apply(OnSourceItemRemoved);
                        break;
                    // A reset re-reads the full list from the monitor, the same way a poll does.
                    case NotifyCollectionChangedAction.Reset:
                        var items = _eventMonitor.GetItems();
                        ApplyItems(items);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Appends the new events in one batch, then scrolls to the last item when auto-scroll is
        /// on. The scroll is skipped while no view is attached.
        /// </summary>
        private void OnSourceItemsAdded(IEnumerable<TmUnionEventProxy> items)
        {
            Items.AddRange(items);
            if (IsAutoScroll)
            {
                var lastEvent = Items.LastOrDefault();
                _view?.ScrollTo(lastEvent);
            }
        }

        /// <summary> Call from libevent thread, in lock(_itemsSynchronizer) </summary>
        private void OnSourceItemAdded(TmUnionEventProxy item)
        {
            Items.Add(item);
            if (IsAutoScroll)
                _view.ScrollTo(item);
        }

        /// <summary> Call from libevent thread, in lock(_itemsSynchronizer) </summary>
        private void OnSourceItemRemoved(TmUnionEventProxy item)
        {
            Items.Remove(item);
        }

        /// <summary>
        /// A null list while disconnected leaves Items untouched. A null list while connected
        /// empties Items, doing nothing if it is already empty. A non-null list replaces Items with
        /// notifications switched off, then a single Refresh and a count update run in finally, so
        /// the grid sees one reset instead of one event per item.
        /// </summary>
        private void ApplyItems(IList<TmUnionEventProxy> items)
        {
            lock (_itemsSynchronizer)
            {
                if (items == null)
                {
                    if (!Infrastructure.IsConnected)
                        return; // Maybe suspended. Скорее всего список пуст. Но мы не трогаемь список событий, пока не будет замена.

                    if (Items.Count == 0)
                        return;
                    Items.Clear();
                    UpdateTools();
                    return;
                }

                Items.IsNotifying = false;
                try
                {
                    Items.Clear();
                    Items.AddRange(items);
                }
                finally
                {
                    Items.IsNotifying = true;
                    Items.Refresh();
                    UpdateTools();
                }
            }
        }

        /// <summary>
        /// Counts are built in a local array and copied into the existing array, so bindings keep
        /// the same instance. One property notification then covers all four counts.
        /// </summary>
        private void UpdateTools()
        {
            var eventsCountByImportance = new int[4];
            foreach (var x in Items)
                eventsCountByImportance[x.Importance]++;

            for (int Imp = 0; Imp < 4; Imp++)
                EventsCountByImportance[Imp] = eventsCountByImportance[Imp];
            NotifyOfPropertyChange(()=>EventsCountByImportance);
        }

        /// <summary>
        /// Does nothing until the view has a grid. On the first call it captures the grid's filter
        /// collection, creates the descriptor and subscribes to resets. An empty new filter removes
        /// the descriptor if it was present. A changed non-empty filter adds the descriptor, or
        /// removes and re-adds it so the grid evaluates the expression again with the new
        /// _quickFilter.
        /// </summary>
        private void ProceedQuickFilter()
        {
            if (_view?.GridViewElement == null)
                return;

            if (_filterCollection == null)
            {
                _filterCollection = _view.GridViewElement.FilterDescriptors;
                _quickFilterDescriptor = new FilterDescriptor<TmUnionEventProxy> { FilteringExpression = item => IsConformForQuickFilter(item) };
                // A reset from outside, such as clearing all filters in the grid, turns every
                // checkbox back on, so the checkboxes match the now unfiltered grid.
                _filterCollection.CollectionChanged += (sender, ea) =>
                {
                    // Игнорируем события при установке фильтра из этого класса (чтобы не было ложного сброса фильтра в panelKeeper)
                    if (_inSetViewFilter)
                        return;

                    if (ea.Action == NotifyCollectionChangedAction.Reset)
                        ClearQuickFilter();
                };
            }

            var newQuickFilter = CreateNewQuickFilter();

            if (newQuickFilter.IsEmpty())
            {
                if (_quickFilter.IsEmpty())
                    return;

                _quickFilter = newQuickFilter;
                if (_filterCollection.Contains(_quickFilterDescriptor))
                    _filterCollection.Remove(_quickFilterDescriptor);
                return;
            }

            if (newQuickFilter == _quickFilter)
                return;

            _quickFilter = newQuickFilter;

            if (!_filterCollection.Contains(_quickFilterDescriptor))
                _filterCollection.Add(_quickFilterDescriptor);
            else
            {
                _filterCollection.Remove(_quickFilterDescriptor);
                _filterCollection.Add(_quickFilterDescriptor);
            }
        }

        /// <summary>
        /// A null item is always hidden. An empty filter shows everything. Otherwise the item's
        /// importance, converted to its flag, must be among the selected flags.
        /// </summary>
        private bool IsConformForQuickFilter(TmUnionEventProxy item)
        {
            if (item == null)
                return false;

            if (_quickFilter.IsEmpty())
                return true;

            if (_quickFilter.Importances != TmEventImportances.NoValue)
            {
                if (!_quickFilter.Importances.HasFlag(TmEvent.ImportanceToFlag(item.Importance)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// When all four checkboxes hold the same value, the result is the empty filter, so all
        /// unchecked also shows every event. For example, [true,false,true,true] differs at index
        /// 1, so res becomes false and Importances gets the flags for 0, 2 and 3. For
        /// [false,false,false,false], res stays true and the filter is empty.
        /// </summary>
        private QuickFilter CreateNewQuickFilter()
        {
            var importances = TmEventImportances.NoValue;

            bool showFirst = false;
            var res = true;
            for (int imp = 0; imp < ShowEventsByImportance.Length; imp++)
            {
                var shownImp = ShowEventsByImportance[imp];

                if (imp == 0)
                    showFirst = shownImp;
                else if (res && shownImp != showFirst)
                    res = false; // показаны были не все, или не все и в разном количестве

                if (shownImp)
                    importances |= TmEvent.ImportanceToFlag(imp);
            }

            var quickFilter = new QuickFilter();

            if (!res)
                // показаны были не все, или не все и в разном количестве
                quickFilter.Importances = importances;

            return quickFilter;
        }
        
        /// <summary>
        /// Leaves only importance 3 checked, then rebuilds the grid filtering from scratch.
        /// </summary>
        public void ResetViewFilterToImportance3()
        {
            for (int imp = 0; imp < ShowEventsByImportance.Length; imp++)
                ShowEventsByImportance[imp] = false;

            ShowEventsByImportance[3] = true;
            NotifyOfPropertyChange(()=>ShowEventsByImportance);

            ResetViewFilterToControls();
        }

        /// <summary>
        /// Resetting _quickFilter makes the next comparison see a change. Clearing every descriptor
        /// in the grid's collection with _inSetViewFilter set stops the reset handler from turning
        /// all checkboxes back on. ProceedQuickFilter then adds the descriptor for the current
        /// checkboxes.
        /// </summary>
        private void ResetViewFilterToControls()
        {
            _quickFilter = default;
            _inSetViewFilter = true;
            try
            {
                _filterCollection?.Clear();
            }
            finally
            {
                _inSetViewFilter = false;
            }
            ProceedQuickFilter();
        }

        #endregion
        
        #region Actions

        /// <summary>
        /// Does nothing when no monitor is resolved. Otherwise acknowledgement is delegated to the
        /// monitor.
        /// </summary>
        public async void AckItem(TmUnionEventProxy eventProxy)
        {
            var monitor = _eventMonitor;
            // ReSharper disable once PossibleNullReferenceException
            if (monitor == null)
                return;
            await monitor.AckItem(eventProxy);
        }

        /// <summary>
        /// Returns false when no monitor is resolved, otherwise the monitor's own result.
        /// </summary>
        public bool RemoveItem(TmUnionEventProxy eventProxy)
        {
            var monitor = _eventMonitor;
            // ReSharper disable once PossibleNullReferenceException
            if (monitor == null)
                return false;
            return monitor.RemoveItem(eventProxy);
        }

        /// <summary>
        /// Requires the user's acknowledge permission, a resolved monitor, and a monitor whose
        /// NeedAckTypes is not None. It is re-raised once the monitor is found on first activation.
        /// </summary>
        public bool CanAckAll => Infrastructure.UserService.CanAck() && _eventMonitor != null && _eventMonitor.NeedAckTypes != NeedAckTypes.None;

        public async Task AckAll()
        {
            // ReSharper disable once PossibleNullReferenceException
            if (_eventMonitor == null)
                return;

            await _eventMonitor.AckAll();
        }

        /// <summary>
        /// Removal of acknowledged events is offered only when a monitor exists and does not ban
        /// deletion.
        /// </summary>
        public bool CanRemoveAllAcked => _eventMonitor != null && !_eventMonitor.DeleteBan;

        public void RemoveAllAcked()
        {
            _eventMonitor?.RemoveAllAcked();
        }

        /// <summary>
        /// The title gets the grid's filter text, which includes the quick filter text, truncated
        /// to 255 characters. The rows passed on are a list copy of the view's current collection,
        /// or null when there is no view.
        /// </summary>
        public async void OpenReportAll()
        {
            var docTitle = DisplayName;
            var viewFilter = GridToolsVm.GetViewFilterString(_quickFilter.ToString());

            if (!string.IsNullOrEmpty(viewFilter))
                docTitle += "\nФильтр просмотра: " + viewFilter.TruncateIfLongerThan(255);

            await _shell.OpenReportInNewTab(_view?.CurrentCollection?.ToList(), docTitle, DisplayName);
        }
        
        /// <summary>
        /// Opens the list of tags with blocked events as a modal dialog owned by this document.
        /// </summary>
        public async void OpenBlockedTags()
        {
            var modalService = GetRelevantModalService();
            var tagsWithBlockedEvents = _infr.MakeDocument<ITagsWithBlockedEvents>();
            await modalService.ShowAsync(tagsWithBlockedEvents.SetOwner(this));
        }
        
        /// <summary>
        /// A null item shows an error toast. Otherwise the scheme opens only when the event has
        /// action equipment and an extra id.
        /// </summary>
        public async void OpenSchemeByEquipmentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (item.HasActionEquipment && item.UserAction?.ExtraId != null)
                await OpenSchemeInLocation(location, item.UserAction.ExtraId.Value);
        }

        /// <summary>
        /// Like the scheme action, but opens the document named by the event's action extra id.
        /// </summary>
        public async void OpenDocumentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (item.HasActionDocument && item.UserAction?.ExtraId != null)
                await TryOpenDocumentInLocation(location, item.UserAction.ExtraId.Value);
        }

        /// <summary>
        /// Opens a scheme only when the event has a telemetry address that parses. Otherwise
        /// nothing happens.
        /// </summary>
        public async void OpenSchemeByTmAddrInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (item.HasTmAddr && TmAddr.TryParse(item.TmAddrString, out var tmAddr))
                await OpenSchemeInLocation(location, tmAddr);
        }

        /// <summary>
        /// Opens a chart when the event's address string parses, without checking HasTmAddr first.
        /// </summary>
        public void OpenChart(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (TmAddr.TryParse(item.TmAddrString, out var tmAddr))
                _shell.OpenChartInNewTab(tmAddr);
        }

        public async void OpenReport(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (TmAddr.TryParse(item.TmAddrString, out var tmAddr))
                await _shell.OpenReportInNewTab(tmAddr);
        }

        /// <summary>
        /// With a parsed address, the archive is narrowed to that address and the event's class id,
        /// which is 0 when there is no TmEvent. Without one, the archive opens at the event time
        /// with no address.
        /// </summary>
        public void OpenNearestEvents(TmUnionEventProxy item, NearestEventsContext context)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (item.HasTmAddr && TmAddr.TryParse(item.TmAddrString, out var tmAddr))
            {
                _shell.OpenEventsArchiveInNewTab(item.Time, context, tmAddr, item.TmEvent?.TmClassId ?? 0);
                return;
            }

            _shell.OpenEventsArchiveInNewTab(item.Time, context, (TmAddr) null);
        }

        /// <summary>
        /// Cancelling the date prompt ends silently. A confirmed prompt that left no value shows an
        /// error toast instead of blocking.
        /// </summary>
        public async void BlockTmTagEventsForCustomTime(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            DateTime? endBlockTime = null;
            if (!await GetRelevantModalService().TryPromptDateTimeAsync(result => endBlockTime = result, 
                 "Укажите время окончания блокировки", "Заблокировать"))
                return;
            if (!endBlockTime.HasValue)
            {
                ShowToastError("Ошибка установки времени блокировки");
                return;
            }
            await BlockTmTagEvents(item, endBlockTime.Value);
        }

        /// <summary>
        /// The end time is local now plus the given minutes. For example, 30 at 10:00 blocks until
        /// 10:30.
        /// </summary>
        public async void BlockTmTagEventsForMinutes(TmUnionEventProxy item, int minutesToBlock)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }
            
            var blockMinutes = minutesToBlock;
            await BlockTmTagEvents(item, DateTime.Now.AddMinutes(blockMinutes));
        }

        /// <summary>
        /// The address comes from item.TmEvent rather than from the proxy. The reason prompt
        /// appears only when the user setting asks for it, and cancelling it aborts the block. The
        /// tag is refreshed through the API before the temporary block. Only when the block
        /// succeeds is the message published, with the end time and reason, and a success toast
        /// shown.
        /// </summary>
        public async Task BlockTmTagEvents(TmUnionEventProxy item, DateTime endBlockTime)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }
            // Items without a TmEvent have no tag to block and are skipped.
            if (item.TmEvent?.HasTmAddr == true && TmAddr.TryParse(item.TmEvent.TmAddrString, out var tmTagAddr))
            {
                string comment = string.Empty;
                if (AskForTmTagEventsBlockReason &&
                    !await GetRelevantModalService().TryPromptAsync(
                        result => comment = result,
                        "Укажите причину блокировки (можно оставить поле пустым)"))
                    return;

                var tag = TmTag.Create(tmTagAddr);
                await _api.UpdateTagPropertiesAndClassData(tag);
                var success = await _api.BlockTagEventsTemporarily(tag, endBlockTime);
                if (success)
                {
                    await _mqService.PublishTmTagEventsBlockedTemporarily(tag, endBlockTime, comment);
                    ShowToast($"Новые тревоги и события для \"{tag.Name}\" заблокированы");
                }
                else
                {
                    ShowToastError($"Ошибка блокировки \"{tag.Name}\"");
                }
            }
        }

        /// <summary>
        /// The workspace bar tools and the context tool menu both work on this document and on the
        /// first GridToolsVm.
        /// </summary>
        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new LiveEventsTools(this);
        }

        public override IList<ItemBase> CollectToolMenu()
        {
            return GridToolsVm.CollectMenu();
        }

        #endregion
    }
}

/*
 * Shows the live events of one monitor, found by the document id, by mirroring them into the Items
 * collection behind a grid. On the first polling activation it binds the monitor, loads the saved
 * grid layout and hooks up grid tools; every activation subscribes to the monitor's
 * CollectionChanged, and deactivation unsubscribes. Each polling iteration reloads all items,
 * recounts events per importance and reapplies a quick filter built from the four
 * ShowEventsByImportance switches. Incremental changes and full reloads both lock
 * _itemsSynchronizer, so an add or remove cannot interleave with a full replace.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Events.Interfaces;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Belbeno.Oik.Utils;
using JetBrains.Annotations;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Belbeno.Oik.Modules.Events.Documents.EventsMonitor
{
    [AppBaseNs.Interfaces.RegularDocument(FactoryId = FactoryIds.EventsMonitor, DocumentType = typeof(IEventsMonitorDocument), FactoryName = "Монитор событий [ID]", IconKey = "|TabEventsMonitor")]
    [Export(typeof(IEventsMonitorDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed partial class EventsMonitorDocumentViewModel : DocumentEh, IEventsMonitorDocument, IOrderParentContextResources
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private readonly IMqService _mqService;
        private readonly ITmEventBroker _tmEventBroker;

        // ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
        public GridToolsViewModel GridTools { get; }

        #region Свойства

        private IEventsMonitorDocumentView _view;
        /// <summary>
        /// Bound on the first polling activation; while it is null, most commands and properties
        /// fall back to doing nothing or denying.
        /// </summary>
        private ITmEventMonitor _eventMonitor;

        /// <summary>
        /// The filter last applied to the grid, compared with a freshly built one to detect switch
        /// changes; the default value means no importance filter.
        /// </summary>
        private QuickFilter _quickFilter;
        /// <summary>
        /// One descriptor instance is created lazily and removed and re-added to refresh the grid;
        /// its predicate reads _quickFilter each time it is evaluated.
        /// </summary>
        private FilterDescriptorBase _quickFilterDescriptor;
        private CompositeFilterDescriptorCollection _filterCollection;
        /// <summary>
        /// Set while this code clears the grid's filters itself, so the reset handler does not
        /// treat that clear as the user dropping all filters.
        /// </summary>
        private bool _inSetViewFilter;

        /// <summary>
        /// With no monitor bound, deletion is treated as banned.
        /// </summary>
        public bool IsDeleteBan => _eventMonitor?.DeleteBan ?? true;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

        /// <summary>
        /// Polling period in milliseconds; polling starts when the document is activated.
        /// </summary>
        protected override int UpdateInterval => 1000;

        protected override ExecutionContextType PollingContextType => ExecutionContextType.Default;

        protected override bool PollingUsesConnection => true;

        public BindableCollection<TmUnionEventProxy> Items { get; } = new BindableCollection<TmUnionEventProxy>();

        private bool _isAutoScroll;
        public bool IsAutoScroll
        {
            get => _isAutoScroll;
            private set
            {
                if (_isAutoScroll == value) return;
                _isAutoScroll = value;
                OnPropertyChanged(nameof(IsAutoScroll));
            }
        }

        private readonly object _itemsSynchronizer = new object();
        /// <summary>
        /// Indexed by importance 0 to 3; the arrays are shared by reference, their elements are
        /// changed in place and change notification is raised for the whole array.
        /// </summary>
        public bool[] ShowEventsByImportance { get; } = new bool[4];
        public int[] EventsCountByImportance { get; } = new int[4];

        private bool _askForTmTagEventsBlockReason;
        public bool AskForTmTagEventsBlockReason
        {
            get => _askForTmTagEventsBlockReason;
            private set
            {
                if (_askForTmTagEventsBlockReason == value) return;
                _askForTmTagEventsBlockReason = value;
                OnPropertyChanged(nameof(AskForTmTagEventsBlockReason));
            }
        }
        #endregion

        [ImportingConstructor]
        public EventsMonitorDocumentViewModel(
            IInfrastructure infr,
            IShell shell,
            IOikDataApi api,
            IMqService mqService,
            ITmEventBroker tmEventBroker)
        {
            _infr = infr;
            _shell = shell;
            _api = api;
            _mqService = mqService;
            _tmEventBroker = tmEventBroker;
            DisplayName = "Монитор событий";
            // User settings are read before the grid tools are built, and all importance switches
            // start on, so at first no quick filter applies.
            LoadUserSettings();
            GridTools = new GridToolsViewModel(_infr, true, true);
            ClearQuickFilter();
        }

        private void ClearQuickFilter()
        {
            // Turning all four switches on makes CreateNewQuickFilter return an empty filter;
            // resetting _quickFilter matches a filter collection that, after a reset, no longer
            // holds the descriptor.
            for (var i = 0; i < ShowEventsByImportance.Length; i++)
            {
                ShowEventsByImportance[i] = true;
            }
            NotifyOfPropertyChange(() => ShowEventsByImportance);
            _quickFilter = default;
        }

        private void LoadUserSettings()
        {
            var settings = _infr.DataContext.GetUserSettings();
            IsAutoScroll = settings.AlertsEventsAutoScroll;
            AskForTmTagEventsBlockReason = settings.AlertsAskForTmTagBlockReason;
        }

        private void RefreshDisplayName()
        {
            // Uses the bound monitor's name, or before binding asks the broker by id, and keeps
            // the default title when there is no id or no monitor is found.
            var name = "Монитор событий";
            if (!VarKey.IsNull(DocId))
            {
                var eventMonitor = _eventMonitor;
                if (eventMonitor == null)
                {
                    var id = DocId.AsString();
                    eventMonitor = _tmEventBroker.FindMonitor<ITmEventMonitor>(id);
                }

                if (eventMonitor != null)
                {
                    name = eventMonitor.Name;
                }
            }
            DisplayName = name;
        }

        protected override bool CanChangeDocIdPreview(VarKey newId, object documentContext)
        {
            // The id may be set only once, while it is still null.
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
            // A view that does not implement IEventsMonitorDocumentView leaves _view null, which
            // turns off scrolling, quick filtering and grid settings.
            _view = view as IEventsMonitorDocumentView;
        }

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        protected override void OnPollingActivatedBeg(bool isFirst)
        {
            // Only the first activation binds the monitor and throws if the id is missing or no
            // monitor has it; later activations only subscribe again.
            if (isFirst)
            {
                if (VarKey.IsNull(DocId))
                {
                    throw new SystemException("ERROR");
                }
                var id = DocId.AsString();
                var eventMonitor = _tmEventBroker.FindMonitor<ITmEventMonitor>(id);
                if (eventMonitor == null)
                {
                    throw new SystemException("Монитор событий не найден, ID=" + id);
                }
                _eventMonitor = eventMonitor;
                RefreshDisplayName();
                NotifyOfPropertyChange(() => CanAckAll);
                NotifyOfPropertyChange(() => CanRemoveAllAcked);

                if (_view != null)
                {
                    // The saved layout is looked up by a per-monitor settings id and applied
                    // before GridTools is set up with that same id.
                    var gridSettingsId = DbService.GetIdForLiveEventsGridSettings(id);
                    if (_infr.DataContext.UiItemCollection.TryGetValue(gridSettingsId, out var uiItemDto))
                    {
                        GridViewHelper.LoadFromXml(_view.GridViewElement, uiItemDto.Xml1, LoadOptions.None);
                    }

                    GridTools.Setup(_view.GridViewElement, gridSettingsId);
                }
            }

            if (_eventMonitor == null) return;
            // The handler is added on each activation and removed in OnPollingDeactivatedBeg, so
            // it is attached only while polling is active.
            _eventMonitor.CollectionChanged += EventMonitorCollectionChanged;
        }

        protected override Task MainIteration(object executorIdentity, CancellationToken stopToken)
        {
            // Stop is checked between steps, so a cancelled iteration neither applies the fetched
            // items nor touches the filter.
            if (IsPollingNeedStop(executorIdentity, stopToken))
            {
                return Task.CompletedTask;
            }
            // The whole list is fetched on every iteration, and ApplyItems replaces the collection
            // with it.
            var items = _eventMonitor.GetItems();
            if (IsPollingNeedStop(executorIdentity, stopToken))
            {
                return Task.CompletedTask;
            }
            ApplyItems(items);
            if (IsPollingNeedStop(executorIdentity, stopToken))
            {
                return Task.CompletedTask;
            }
            OnIterationEnd();

            return Task.CompletedTask;
        }

        private void OnIterationEnd()
        {
            ProceedQuickFilter();
        }

        protected override void OnPollingDeactivatedBeg(bool isLast)
        {
            if (_eventMonitor == null) return;
            _eventMonitor.CollectionChanged -= EventMonitorCollectionChanged;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        private void EventMonitorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Shares the lock with ApplyItems, so an incremental change never overlaps a full
            // replace.
            lock (_itemsSynchronizer)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // With this feature on, added items are not copied here; they arrive with
                        // the next full polling reload, and only auto-scroll to the current last
                        // row happens.
                        if (JoFeature.LiveEventsOptimization.IsEnabled)
                        {
                            if (!IsAutoScroll) return;
                            var last = Items.LastOrDefault();
                            _view?.ScrollTo(last);
                            return;
                        }

                        OnSourceItemsAdded(e.NewItems.OfType<TmUnionEventProxy>());
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        e.OldItems.OfType<TmUnionEventProxy>().Apply(OnSourceItemRemoved);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset refetches and replaces the full list.
                        var items = _eventMonitor.GetItems();
                        ApplyItems(items);
                        break;
                }
            }
        }

        private void OnSourceItemsAdded([NotNull] IEnumerable<TmUnionEventProxy> items)
        {
            // Auto-scroll targets the last row after the whole batch is appended.
            Items.AddRange(items);
            if (IsAutoScroll)
            {
                var last = Items.LastOrDefault();
                _view?.ScrollTo(last);
            }
        }

        // замечание использовать только для последовательного добавления по одному элементу,
        // в противном случае могут быть проблемы с прокруткой (т.к. ScrollTo использует индекс после добавления)
        private void OnSourceItemAdded([NotNull] TmUnionEventProxy item)
        {
            Items.Add(item);
            if (IsAutoScroll)
            {
                _view.ScrollTo(item);
            }
        }

        private void OnSourceItemRemoved([NotNull] TmUnionEventProxy item)
        {
            // Removal matches the item by the collection's equality, so an item not present is
            // ignored.
            Items.Remove(item);
        }

        // замечание items может быть null
        // items должен быть не null для сохранения асинхронности
        private void ApplyItems([CanBeNull] IList<TmUnionEventProxy> items)
        {
            lock (_itemsSynchronizer)
            {
                // A null list clears Items only while connected and when rows exist, so a null
                // fetched while disconnected leaves the last known events on screen.
                if (items == null)
                {
                    if(!Infrastructure.IsConnected) return;
                    if (Items.Count == 0) return;
                    Items.Clear();
                    UpdateTools();
                    return;
                }
                // Notifications are paused during Clear and AddRange, so the grid gets one Refresh
                // instead of a change per item; finally restores them even if adding throws.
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

        private void UpdateTools()
        {
            // Counts are indexed by item.Importance; for example, items of importance 0, 3 and 3
            // give [1, 0, 0, 2], copied into EventsCountByImportance.
            var counts = new int[4];
            foreach (var item in Items)
            {
                counts[item.Importance]++;
            }

            for (var i = 0; i <= 3; i++)
            {
                EventsCountByImportance[i] = counts[i];
            }

            NotifyOfPropertyChange(() => EventsCountByImportance);
        }

        private void ProceedQuickFilter()
        {
            // Needs a loaded grid; on the first call it captures the grid's filter collection,
            // creates the single descriptor and hooks up the reset handler.
            if (_view?.GridViewElement == null) return;
            if (_filterCollection == null)
            {
                _filterCollection = _view.GridViewElement.FilterDescriptors;
                _quickFilterDescriptor = new FilterDescriptor<TmUnionEventProxy>
                {
                    FilteringExpression = item => IsConformForQuickFilter(item)
                };
                _filterCollection.CollectionChanged += (sender, ea) =>
                {
                    if (_inSetViewFilter) return;
                    // A reset not started by ResetViewFilterToControls means the grid's filters
                    // were cleared elsewhere, so the switches are turned back on.
                    if (ea.Action == NotifyCollectionChangedAction.Reset)
                    {
                        ClearQuickFilter();
                    }
                };
            }

            // кэш не учитывается всвязи с необходимостью учитывать возможное изменение типа события

            var fl = CreateNewQuickFilter();
            if (fl.IsEmpty())
            {
                // An empty filter removes the descriptor only if a non-empty filter was applied
                // before.
                if (_quickFilter.IsEmpty()) return;
                _quickFilter = fl;
                if (_filterCollection.Contains(_quickFilterDescriptor))
                {
                    _filterCollection.Remove(_quickFilterDescriptor);
                }
                return;
            }

            // An unchanged filter needs no work; a changed one is removed and re-added so the grid
            // evaluates the predicate again with the new _quickFilter.
            if (fl == _quickFilter) return;
            _quickFilter = fl;
            if (!_filterCollection.Contains(_quickFilterDescriptor))
            {
                _filterCollection.Add(_quickFilterDescriptor);
                return;
            }
            _filterCollection.Remove(_quickFilterDescriptor);
            _filterCollection.Add(_quickFilterDescriptor);
        }

        private bool IsConformForQuickFilter([CanBeNull] TmUnionEventProxy item)
        {
            // Passes every item when no importance filter is set; otherwise the flag for the
            // item's importance must be in the chosen set.
            if (item == null) return false;
            if (_quickFilter.IsEmpty()) return true;
            if (_quickFilter.Importances != TmEventImportances.None)
            {
                if (!_quickFilter.Importances.HasFlag(TmEvent.ImportanceToFlag(item.Importance))) return false;
            }

            return true;
        }

        private QuickFilter CreateNewQuickFilter()
        {
            // When all four switches agree, whether all on or all off, the result is empty and
            // nothing is filtered; for example, on, off, off, on gives the flags for importance 0
            // and 3.
            var imp = TmEventImportances.None;
            var first = false;
            var isSame = true;
            for (var i = 0; i < ShowEventsByImportance.Length; i++)
            {
                var show = ShowEventsByImportance[i];
                if (i == 0)
                {
                    first = show;
                }
                else if (isSame && show != first)
                {
                    isSame = false;
                } 

                if (!show) continue;
                imp |= TmEvent.ImportanceToFlag(i);
            }

            var fl = new QuickFilter();
            if (!isSame)
            {
                fl.Importances = imp;
            }

            return fl;
        }

        // только для команд
        public void ResetViewFilterToImportance3()
        {
            // Turns on only importance 3, then rebuilds the grid filters from the switches.
            for (var i = 0; i < ShowEventsByImportance.Length; i++)
            {
                ShowEventsByImportance[i] = false;
            }
            ShowEventsByImportance[3] = true;
            NotifyOfPropertyChange(() => ShowEventsByImportance);
            ResetViewFilterToControls();
        }

        // вызов крайне нежелателен и делается только в том случае если альтернативные варианты не приемлены
        private void ResetViewFilterToControls()
        {
            // Clears every grid filter, not just the quick one, with _inSetViewFilter set so the
            // reset handler keeps the new switches; ProceedQuickFilter then sees a changed filter
            // and adds the descriptor again.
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

        /// <summary>
        /// Compared only by Importances, so the default value equals any empty filter.
        /// </summary>
        private struct QuickFilter
        {
            public TmEventImportances Importances;

            public bool IsEmpty()
            {
                return Importances == TmEventImportances.None;
            }

            public static bool operator ==(QuickFilter item1, QuickFilter item2)
            {
                return item1.Importances == item2.Importances;
            }

            public static bool operator !=(QuickFilter item1, QuickFilter item2)
            {
                return !(item1 == item2);
            }

            public static bool Equals(QuickFilter item1, QuickFilter item2)
            {
                return item1 == item2;
            }

            public override bool Equals(object other)
            {
                if (other is QuickFilter filter)
                {
                    return Equals(this, filter);
                }
                return false;
            }

            public override string ToString()
            {
                // Lists the description of each nonzero flag that is set, joined by the word for
                // OR inside an importance label; an empty filter gives an empty string.
                if (IsEmpty()) return string.Empty;
                var importances = Importances;
                var parts = Enum.GetValues(typeof(TmEventImportances))
                    .Cast<TmEventImportances>()
                    .Where(imp => (int)imp > 0 && importances.HasFlag(imp))
                    .Select(imp => "= \"" + imp.GetDescription() + "\"");
                return "(Важн. " + string.Join(" ИЛИ ", parts) + ")";
            }
        }
    }
}

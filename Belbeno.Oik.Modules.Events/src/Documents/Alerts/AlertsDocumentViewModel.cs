/*
 * A document view model that polls the data API for the current alert list and merges it into a
 * bindable collection of proxies keyed by event id. After each merge it recomputes the counters
 * and command flags that drive the toolbar. After each polling iteration, a quick filter built
 * from the importance and tag-type toggles is kept as one reusable descriptor in the grid's filter
 * collection. Commands act on one proxy or on every item and report through toasts. The view
 * arrives in OnViewLoaded, and both the grid-settings restore and the filter hookup need that view
 * to exist first.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Events.Documents.Alerts;

[Export(typeof(IAlertsDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[SingletonDocument(FactoryId = FactoryIds.Alerts, FactoryName = "Монитор тревог", DocumentType = typeof(IAlertsDocument), IconKey = "|TabAlerts")]
public sealed class AlertsDocumentViewModel: DocumentEh, IAlertsDocument
{
    /// <summary>
    /// When true, ApplyItems throttles Items.Refresh and UpdateTools so they run only when more
    /// than 3 seconds have passed since the previous refresh.
    /// </summary>
    private static bool _optimizeRefresh = true;
    /// <summary>
    /// Selects between RemoveRange with a one-element array and a plain Remove when ApplyItems
    /// drops a stale item.
    /// </summary>
    private static bool _useRemovePatch = false;

    private readonly IInfrastructure   _infr;
    private readonly IShell            _shell;
    private readonly IOikDataApi       _api;
    private readonly IMqService _mqService;

    private IAlertsDocumentView? _view;

    public GridToolsViewModel GridTools { get; }

    private bool _isAutoScroll;

    public bool IsAutoScroll
    {
        get => _isAutoScroll;
        private set
        {
            if (_isAutoScroll == value) return;
            _isAutoScroll = value;
            OnPropertyChanged();
        }
    }

    private bool _askForTmTagEventsBlockReason;

    public bool AskForTmTagEventsBlockReason
    {
        get => _askForTmTagEventsBlockReason;
        private set
        {
            if (_askForTmTagEventsBlockReason == value) return;
            _askForTmTagEventsBlockReason = value;
            OnPropertyChanged();
        }
    }

    public bool AreMicroSeriesEnabled => _infr.TmServerFeatures.AreMicroSeriesEnabled;

    public BindableCollection<TmAlertProxy> Items { get; } = new();

    /// <summary>
    /// Toggles indexed by importance 0..3, read by CreateNewQuickFilter. Elements are changed in
    /// place, so callers must raise NotifyOfPropertyChange for the array themselves.
    /// </summary>
    public bool[] ShowAlertsByImportance { get; } = new bool[4];

    private bool _showHasTmStatus = true;
    public bool ShowHasTmStatus
    {
        get => _showHasTmStatus;
        set
        {
            if (_showHasTmStatus == value)
                return;
            _showHasTmStatus = value;
            OnPropertyChanged();
        }
    }

    private bool _showHasTmAnalog = true;
    public bool ShowHasTmAnalog
    {
        get => _showHasTmAnalog; 
        set
        {
            if (_showHasTmAnalog == value)
                return;
            _showHasTmAnalog = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Filled in place by UpdateTools, which indexes it by Alert.Importance, so importances are
    /// expected to be in 0..3.
    /// </summary>
    public int[] AlertsCountByImportance { get; } = new int[4];

    private int _tmStatusesCount;
    public int TmStatusesCount 
    {
        get => _tmStatusesCount;
        private set
        {
            if (_tmStatusesCount == value)
                return;
            _tmStatusesCount = value;
            OnPropertyChanged();
        }
    }

    private int _tmAnalogsCount;
    public int TmAnalogsCount
    {
        get => _tmAnalogsCount;
        private set
        {
            if (_tmAnalogsCount == value)
                return;
            _tmAnalogsCount = value;
            OnPropertyChanged();
        }
    }

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.ChildIterations;
    protected override int UpdateInterval => 1000;
    protected override ExecutionContextType PollingContextType => ExecutionContextType.Document;
    protected override ExceptionPolicy PollingExceptionPolicy => ExceptionPolicy.Recast;
    protected override bool PollingUsesConnection => true;
    
    /// <summary>
    /// Zero ticks means no refresh has happened yet, so the first ApplyItems call always refreshes.
    /// </summary>
    private DateTime _refreshTickDateTime = new DateTime(0);

    
    [ImportingConstructor]
    public AlertsDocumentViewModel(IInfrastructure infr, IShell shell, IOikDataApi api, IMqService mqService)
    {
        _infr = infr;
        _shell = shell;
        _api = api;
        _mqService = mqService;
        DisplayName = "Монитор тревог";
        
        LoadUserSettings();
        GridTools = new GridToolsViewModel(_infr, true, true);
        // Leaves every toggle on and _quickFilter empty, so the first ProceedQuickFilter adds no
        // descriptor to the grid.
        ClearQuickFilter();
    }

    /// <summary>
    /// Resets the toggles to show everything without touching the grid's descriptors. It also runs
    /// from the Reset handler in ProceedQuickFilter, which keeps the toggles in step when the
    /// grid's filters are cleared from outside.
    /// </summary>
    private void ClearQuickFilter()
    {
        for (var i = 0; i < ShowAlertsByImportance.Length; i++)
        {
            ShowAlertsByImportance[i] = true;
        }
        
        ShowHasTmStatus = true;
        ShowHasTmAnalog = true;
        
        NotifyOfPropertyChange(() => ShowAlertsByImportance);
        NotifyOfPropertyChange(() => ShowHasTmStatus);
        NotifyOfPropertyChange(() => ShowHasTmAnalog);
        
        _quickFilter = new QuickFilter();
    }
    
    private void LoadUserSettings()
    {
        var userSettings = _infr.DataContext.GetUserSettings();
        IsAutoScroll = userSettings.AlertsEventsAutoScroll;
        AskForTmTagEventsBlockReason = userSettings.AlertsAskForTmTagBlockReason;
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        _view = view as IAlertsDocumentView;
    }

    protected override void OnPollingActivatedBeg(bool isFirst)
    {
        // Runs only on the first activation. If the view is not loaded by then, the saved layout
        // is never restored and GridTools is never set up.
        if (!isFirst)
            return;
        if (_view == null)
            return;

        var id = DbService.GetIdForAlertsGridSettings();
        // The stored grid layout XML is keyed by the same id that GridTools later uses.
        if (_infr.DataContext.UiItemCollection.TryGetValue(id, out var s)) 
            GridViewHelper.LoadFromXml(_view.GridViewElement, s.Xml1);
        GridTools.Setup(_view.GridViewElement, id);
    }
    
    
    
    /// <summary>
    /// The stop check is repeated after each await, so a stopped or cancelled poll never touches
    /// Items or the filter.
    /// </summary>
    protected override async Task MainIteration(object? executorIdentity, CancellationToken stopToken)
    {
        if (IsPollingNeedStop(executorIdentity, stopToken))
            return;
        
        // The micro-series variant is used when the server feature is on; the same flag is passed
        // to every new TmAlertProxy.
        IReadOnlyCollection<TmAlert> alerts =
            AreMicroSeriesEnabled
                ? await _api.GetAlertsWithAnalogMicroSeries()
                : await _api.GetAlerts()
            ;
        
        if (IsPollingNeedStop(executorIdentity, stopToken))
            return;

        ApplyItems(alerts);
        
        if (IsPollingNeedStop(executorIdentity, stopToken))
            return;

        // Still runs when ApplyItems returned early on an empty list, so filter changes made
        // through the toggles are applied on every iteration.
        OnIterationEnd();
    }

    private void OnIterationEnd()
    {
        // Действия, необходимые после каждой итерации, но независимо от того, были ли обновлены данные
        ProceedQuickFilter();
    }


    private bool IsInCellContextMenu() => _view?.IsInCellContextMenu ?? false;
    
    /// <summary>
    /// Merges by id in three steps. Existing proxies are updated in place, proxies missing from the
    /// new list are removed, and the rest are appended in server order. Example: Items holds A,B
    /// and the server returns B,C; B is updated, A is removed and C is appended.
    /// </summary>
    private void ApplyItems(IReadOnlyCollection<TmAlert>? alerts)
    {
        // Refresh is suppressed while a cell context menu is open, so the grid is not redrawn
        // under it.
        _refreshTick = !IsInCellContextMenu();
        
        // Диапазон реального обновления
        if (_refreshTick && _optimizeRefresh)
        {
            _refreshTick = false;
            // Example: the last refresh was at 10:00:00. A call at 10:00:02 skips the refresh, and
            // a call at 10:00:04 refreshes and restamps. Skipped ticks still change Items, but the
            // counters lag until the next refresh.
            if (_refreshTickDateTime.Ticks == 0 || DateTime.Now.Subtract(_refreshTickDateTime).TotalSeconds > 3)
            {
                _refreshTick = true;
                _refreshTickDateTime = DateTime.Now;
            }
        }

        // An empty result is ignored while disconnected or when nothing is shown. Otherwise
        // everything is cleared and UpdateTools runs regardless of the throttle.
        if (alerts == null || alerts.Count == 0)
        {
            // Список тревог должен быть довольно стабильным
            if (!Infrastructure.IsConnected)
                return;
            if (Items.Count == 0)
                return;
            // The warning is logged only when the feature flag is on and more than 20 alerts were
            // being shown.
            if (JoFeature.EmptyAlertsWarning.IsEnabled && Items.Count > 20)
                JoLog.Write(LogEventLevel.Warning, $"AlertsDocumentViewModel: api.GetAlerts = 0");
            
            Items.Clear();
            UpdateTools();
            return;
        }
        
        try
        {
            // Получить Id поступивших данных, при этом проверить их уникальность
            var newAlertsDic = new Dictionary<TmEventElix, TmAlert>(alerts.Count);
            var curAlertsIds = new List<TmEventElix>(alerts.Count);
            foreach (var item in alerts)
            {
                var id = TmEventElix.CreateFromByteArray(item.Id);
                // For a duplicate id, the later alert replaces the earlier one in the dictionary,
                // while curAlertsIds keeps only the first position.
                try
                {
                    newAlertsDic.Add(id, item);
                    curAlertsIds.Add(id);
                }
                catch (ArgumentException)
                {
                    // дубликат
                    newAlertsDic.Remove(id);
                    newAlertsDic.Add(id, item);
                }
            }

            // Iterates over a snapshot because Items is modified inside the loop.
            foreach (var item in Items.ToArray())
            {
                if (newAlertsDic.TryGetValue(item.Id, out var tmEvent))
                {
                    // Обновить существующий

                    item.UpdateAlert(tmEvent);
                    // Dropping the id from both the dictionary and the list marks it as handled,
                    // so the add loop does not create a second proxy.
                    newAlertsDic.Remove(item.Id);
                    curAlertsIds.Remove(item.Id);
                }
                else
                {
                    // Удалить ненужный

                    if (_useRemovePatch)
                        Items.RemoveRange(new[] { item });
                    else
                        Items.Remove(item);
                }
            }

            // Добавить новые

            foreach (var tmEventElix in curAlertsIds)
            {
                if (newAlertsDic.TryGetValue(tmEventElix, out var tmEvent))
                {
                    var textKvit   = new TmAlertProxy(tmEventElix, tmEvent, AreMicroSeriesEnabled);
                    Items.Add(textKvit);
                    // Scrolling happens for each added proxy, so the last one added ends up in
                    // view.
                    if (IsAutoScroll)
                        _view?.ScrollTo(textKvit);
                }
            }
        }
        finally
        {
            // The finally block still refreshes and recounts after a failed merge; the exception
            // then propagates to the polling base.
            if (_refreshTick)
            {
                Items.Refresh();
                UpdateTools();
            }
        }
    }

    /// <summary>
    /// Gathers every flag and count in a single pass over Items. CanAckAll is forced to false when
    /// the user lacks acknowledge permission.
    /// </summary>
    private void UpdateTools()
    {
        var canAckAll = false;
        var canRemoveAll = false;
        var alertsCountByImportance = new int[4];
        var tmStatusesCount = 0;
        var tmAnalogsCount = 0;

        foreach (var item in Items)
        {
            if (item.Alert.IsUnacked) 
                canAckAll = true;
            if (item.Alert.CanRemove) 
                canRemoveAll = true;
            if (item.Alert.HasTmStatus)
                tmStatusesCount++;
            if (item.Alert.HasTmAnalog)
                tmAnalogsCount++;
            alertsCountByImportance[item.Alert.Importance]++;
        }

        if (!Infrastructure.UserService.CanAck())
            canAckAll = false;

        CanAckAll = canAckAll;
        CanRemoveAll = canRemoveAll;
        TmStatusesCount = tmStatusesCount;
        TmAnalogsCount = tmAnalogsCount;
        // Copies into the existing array rather than replacing it, so bindings keep the same
        // instance, and then raises a change notification.
        for (var i = 0; i <= 3; i++)
        {
            AlertsCountByImportance[i] = alertsCountByImportance[i];
        }
        NotifyOfPropertyChange(() => AlertsCountByImportance);
    }
    
    // Быстрый фильтр
    
    private struct QuickFilter
    {
        public TmEventImportances Importances;
        public bool HasTmStatus;
        public bool HasTmAnalog;

        public bool IsEmpty()
        {
            return Importances == TmEventImportances.None
                   && !HasTmAnalog
                   && !HasTmStatus;
        }
        
        /// <summary>
        /// Equality compares all three fields; ProceedQuickFilter uses it to detect whether the
        /// filter changed.
        /// </summary>
        public static bool operator ==(QuickFilter item1, QuickFilter item2)
        {
            return item1.Importances == item2.Importances
                   && item1.HasTmStatus == item2.HasTmStatus
                   && item1.HasTmAnalog == item2.HasTmAnalog;
        }

        public static bool operator !=(QuickFilter item1, QuickFilter item2) => !(item1 == item2);

        public static bool Equals(QuickFilter item1, QuickFilter item2) => item1 == item2;
        public override bool Equals(object? other) => (other is QuickFilter item) && Equals(this, item);

        /// <summary>
        /// Builds the human-readable filter text used in the report title. Example: two importance
        /// flags plus status only gives "(Важн. = "a" ИЛИ = "b") И (Тип = "АПС")".
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty())
                return string.Empty;
            var items = new List<string>();
            if (Importances != TmEventImportances.None)
            {
                var flags = Importances;
                // The imp > 0 condition excludes None, and HasFlag keeps only the importances set
                // in the filter.
                var listImportances = Enum
                                      .GetValues(typeof(TmEventImportances))
                                      .Cast<TmEventImportances>()
                                      .Where(imp => imp > 0 && flags.HasFlag(imp))
                                      .Select(imp => $"= \"{imp.GetDescription()}\"");
                items.Add($"(Важн. {string.Join(" ИЛИ ", listImportances)})");
            }

            if (HasTmStatus && !HasTmAnalog)
                items.Add($"(Тип = \"АПС\")");
            if (HasTmAnalog && !HasTmStatus)
                items.Add($"(Тип = \"Уставка\")");

            return string.Join(" И ", items);
        }
    }

    /// <summary>
    /// The last filter pushed to the grid; ProceedQuickFilter compares each newly built filter
    /// against it.
    /// </summary>
    private QuickFilter _quickFilter;
    /// <summary>
    /// One descriptor instance that is added, removed and re-added; its expression reads
    /// _quickFilter at evaluation time.
    /// </summary>
    private FilterDescriptorBase? _quickFilterDescriptor;
    /// <summary>
    /// The grid's filter collection, cached on the first ProceedQuickFilter that finds a loaded
    /// grid.
    /// </summary>
    private CompositeFilterDescriptorCollection? _filterCollection;
    private bool _refreshTick;
    /// <summary>
    /// Set while ResetViewFilterToControls clears the grid's filters, so the Reset handler does not
    /// wipe the toggles it has just set.
    /// </summary>
    private bool _inSetViewFilter;
    
    /// <summary>
    /// Touches the grid only when the filter built from the toggles differs from the applied one.
    /// Because the descriptor reads _quickFilter live, a changed filter is pushed by removing and
    /// re-adding the same descriptor so the grid re-evaluates.
    /// </summary>
    private void ProceedQuickFilter()
    {
        var gridView = _view?.GridViewElement;
        if (gridView == null)
            return;
            
        if (_filterCollection == null)
        {
            _filterCollection = gridView.FilterDescriptors;
            _quickFilterDescriptor = new FilterDescriptor<TmAlertProxy>
            {
                FilteringExpression = item => IsConformForQuickFilter(item)
            };
            // The handler is attached only once, when the collection is first cached.
            _filterCollection.CollectionChanged += (object? _, NotifyCollectionChangedEventArgs ea) =>
            {
                if (_inSetViewFilter) 
                    return;

                // A Reset caused by clearing the grid's filters elsewhere turns every toggle on
                // and empties _quickFilter, so the next pass has nothing to add.
                if (ea.Action == NotifyCollectionChangedAction.Reset)
                    ClearQuickFilter();
            };
        }
            
        var newFilter = CreateNewQuickFilter();
        if (newFilter.IsEmpty())
        {
            // Both filters are empty, so there is nothing to remove.
            if (_quickFilter.IsEmpty())
                return;
            _quickFilter = newFilter;
            if (_filterCollection.Contains(_quickFilterDescriptor))
                _filterCollection.Remove(_quickFilterDescriptor);
        }
        else
        {
            if (newFilter == _quickFilter)
                return;
            _quickFilter = newFilter;
            if (!_filterCollection.Contains(_quickFilterDescriptor))
                _filterCollection.Add(_quickFilterDescriptor);
            else
            {
                _filterCollection.Remove(_quickFilterDescriptor);
                _filterCollection.Add(_quickFilterDescriptor);
            }
        }
    }
    
    
    /// <summary>
    /// An item passes only when every criterion set in _quickFilter holds for it.
    /// </summary>
    private bool IsConformForQuickFilter(TmAlertProxy item)
    {
        if (item == null)
            return false;
            
        // В пустом фильтре пропускается всё
        if (_quickFilter.IsEmpty())
            return true;
            
        // Фильтр по важности
        if (_quickFilter.Importances != TmEventImportances.None &&
            !_quickFilter.Importances.HasFlag(TmEvent.ImportanceToFlag(item.Alert.Importance)))
        {
            return false;
        }
            
        // Фильтр по заполненности поля TmAnalog
        if (_quickFilter.HasTmAnalog && !item.Alert.HasTmAnalog)
            return false;
            
        // Фильтр по заполненности поля TmStatus
        if (_quickFilter.HasTmStatus && !item.Alert.HasTmStatus)
            return false;
            
        return true;
    }
    
    /// <summary>
    /// Importance is restricted only when the toggles differ. Example: true,true,false,false gives
    /// flag(0)|flag(1), while all-on or all-off gives no restriction. The type is restricted only
    /// when exactly one of status and analog is on.
    /// </summary>
    private QuickFilter CreateNewQuickFilter()
    {
        var importances = TmEventImportances.None;
        var firstValue = false;
        var isEqualAll = true;
        for (var i = 0; i < ShowAlertsByImportance.Length; i++)
        {
            var isSelected = ShowAlertsByImportance[i];
            if (i == 0)
                firstValue = isSelected;
            else if (isEqualAll && isSelected != firstValue)
                isEqualAll = false;
            if (isSelected)
                importances |= TmEvent.ImportanceToFlag(i);
        }
        var quickFilter = default(QuickFilter);
        if (!isEqualAll)
            quickFilter.Importances = importances;
        if (ShowHasTmStatus != ShowHasTmAnalog)
        {
            quickFilter.HasTmAnalog = ShowHasTmAnalog;
            quickFilter.HasTmStatus = ShowHasTmStatus;
        }
        return quickFilter;
    }

    /// <summary>
    /// Shows only importance 3 with both tag types, then clears the grid's filters and reapplies
    /// the quick filter.
    /// </summary>
    public void ResetViewFilterToImportance3()
    {
        for (var i = 0; i < ShowAlertsByImportance.Length; i++)
        {
            ShowAlertsByImportance[i] = false;
        }
        ShowAlertsByImportance[3] = true;
        ShowHasTmStatus = true;
        ShowHasTmAnalog = true;
        NotifyOfPropertyChange(() => ShowAlertsByImportance);
        NotifyOfPropertyChange(() => ShowHasTmStatus);
        NotifyOfPropertyChange(() => ShowHasTmAnalog);
        ResetViewFilterToControls();
    }

    public void ResetViewFilterToHasTmStatus()
    {
        for (var i = 0; i < ShowAlertsByImportance.Length; i++)
        {
            ShowAlertsByImportance[i] = true;
        }
        ShowHasTmStatus = true;
        ShowHasTmAnalog = false;
        NotifyOfPropertyChange(() => ShowAlertsByImportance);
        NotifyOfPropertyChange(() => ShowHasTmStatus);
        NotifyOfPropertyChange(() => ShowHasTmAnalog);
        ResetViewFilterToControls();
    }

    public void ResetViewFilterToHasTmAnalog()
    {
        for (var i = 0; i < ShowAlertsByImportance.Length; i++)
        {
            ShowAlertsByImportance[i] = true;
        }
        ShowHasTmStatus = false;
        ShowHasTmAnalog = true;
        NotifyOfPropertyChange(() => ShowAlertsByImportance);
        NotifyOfPropertyChange(() => ShowHasTmStatus);
        NotifyOfPropertyChange(() => ShowHasTmAnalog);
        ResetViewFilterToControls();
    }

    /// <summary>
    /// Emptying _quickFilter first makes ProceedQuickFilter treat the toggles as a change and add
    /// the descriptor again. Clear also drops any other column filters in the grid.
    /// </summary>
    private void ResetViewFilterToControls()
    {
        _quickFilter = new QuickFilter();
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


    public async void OpenReportAll()
    {
        var title = DisplayName;

        // GridTools combines the quick-filter text with the grid's own filters, and the result is
        // cut to 255 characters for the title.
        var filterString = GridTools.GetViewFilterString(_quickFilter.ToString());
        if (!string.IsNullOrEmpty(filterString))
            title += "\nФильтр просмотра: " + filterString.TruncateIfLongerThan(255);

        // Alerts are taken from the view's CurrentCollection rather than from Items; without a
        // view, the list is null.
        var alertsList = _view?.CurrentCollection.Select(i => i.Alert).ToList();
        await _shell.OpenReportInNewTab(alertsList, title);
    }
    
    // ------------ Квитировать все

    private bool _canAckAll;
    public bool CanAckAll
    {
        get => _canAckAll; 
        private set
        {
            if (_canAckAll == value) return;
            _canAckAll = value;
            OnPropertyChanged();
        }
    }

    public async void AckAll()
    {
        // Both acknowledgements start before either is awaited, so they run concurrently, and the
        // toast appears after both finish.
        var t1 = _api.AckAllStatuses();
        var t2 = _api.AckAllAnalogs();

        await Task.WhenAll(t1, t2);
        ShowToast("Подана команда группового квитирования");
    }

    // ------------ Удалить подтверженные тревоги

    private bool _canRemoveAll;
    public bool CanRemoveAll
    {
        get => _canRemoveAll; 
        private set
        {
            if (_canRemoveAll == value) return;
            _canRemoveAll = value;
            OnPropertyChanged();
        }
    }

    public async void RemoveAll()
    {
        // The snapshot is taken up front because polling can change Items during the awaits that
        // follow.
        var removableAlerts = Items.Where(i => i.Alert.CanRemove).ToList();
        if (removableAlerts.Count == 0)
        {
            ShowToast("Неактивные квитированные тревоги отсутствуют");
            return;
        }

        foreach (var tmAlert in removableAlerts.Select(i => i.Alert))
        {
            // Removals run one after another. The toast count is the number of candidates, not the
            // number of successful removals.
            await _api.RemoveAlert(tmAlert);
        }
        
        ShowToast($"Всего удалено неактивных квитированных тревог: {removableAlerts.Count}");
    }

    public async void OpenBlockedTags()
    {
        var blockedTagsDoc = _infr.MakeDocumentByIoC<ITagsWithBlockedEvents>().SetOwner(this);
        await GetRelevantModalService().ShowAsync(blockedTagsDoc);
    }

    public async void AckAlert(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        await _api.AckTag(item.Alert.TmAddr);
        ShowToast("Подана команда квитирования");
    }

    public async void RemoveAlert(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
            
        // Alerts that cannot be removed are ignored without a message.
        if (!item.Alert.CanRemove)
            return;
            
        var ok = await _api.RemoveAlert(item.Alert);
        if (ok)
            ShowToast("Тревога удалена из списка");
        else
            ShowToastError("Ошибка удаления тревоги из списка");
    }
    
    public void OpenEventsArchive(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        _shell.OpenEventsArchiveInNewTab(item.Alert.TmAddr);
    }

    public void OpenChart(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        _shell.OpenChartInNewTab(item.Alert.TmAddr);
    }

    public async void OpenReport(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        await _shell.OpenReportInNewTab(item.Alert.TmAddr);
    }
    
    public async void OpenSchemeInLocation(DocumentOpenLocation location, TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        await OpenSchemeInLocation(location, item.Alert.TmAddr);
    }

    public async void BlockTmTagEventsForCustomTime(TmAlertProxy? item)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }

        DateTime? endBlockTime = null;
        // The callback stores the chosen time, and a false result means the prompt was cancelled.
        if (!await GetRelevantModalService().TryPromptDateTimeAsync(
                result => endBlockTime = result,
                "Укажите время окончания блокировки",
                "Заблокировать"))
            return;
        if (endBlockTime == null)
        {
            ShowToastError("Ошибка установки времени блокировки");
            return;
        }

        await BlockTmTagEvents(item, endBlockTime.Value);
    }

    public async void BlockTmTagEventsForMinutes(TmAlertProxy? item, int minutesToBlock)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        
        // The block ends at local time now plus the given number of minutes.
        await BlockTmTagEvents(item, DateTime.Now.AddMinutes(minutesToBlock));
    }

    /// <summary>
    /// The reason prompt appears only when the user setting asks for it; cancelling it aborts the
    /// block, and otherwise the comment may stay empty.
    /// </summary>
    public async Task BlockTmTagEvents(TmAlertProxy? item, DateTime endBlockTime)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }

        var comment = string.Empty;
        if (AskForTmTagEventsBlockReason
            && !await GetRelevantModalService().TryPromptAsync(result => comment = result, 
                "Укажите причину блокировки (можно оставить поле пустым)"))
            return;
        
        var tmTag = TmTag.Create(item.Alert.TmAddr);
        // Tag properties are loaded before blocking so that tmTag.Name is available for the
        // message and the toasts.
        await _api.UpdateTagPropertiesAndClassData(tmTag);
        var ok = await _api.BlockTagEventsTemporarily(tmTag, endBlockTime);
        if (ok)
        {
            // The block is published to the message queue only after the API reports success.
            await _mqService.PublishTmTagEventsBlockedTemporarily(tmTag, endBlockTime, comment);
            ShowToast($"Новые тревоги и события для \"{tmTag.Name}\" заблокированы");
        }
        else
        {
            ShowToastError($"Ошибка блокировки \"{tmTag.Name}\"");
        }
    }

    public void OpenNearestEvents(TmAlertProxy? item, NearestEventsContext context)
    {
        if (item == null)
        {
            ShowToastError("Ошибка, попробуйте повторить команду");
            return;
        }
        
        // Opens the archive around the alert's OnTime, narrowed by the given context, address and
        // class.
        _shell.OpenEventsArchiveInNewTab(item.Alert.OnTime, context, item.Alert.TmAddr, item.Alert.TmClassId);
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
        return new AlertsTools(this);
    }

    public override IList<ItemBase> CollectToolMenu()
    {
        // The document's tool menu comes entirely from GridTools.
        return GridTools.CollectMenu();
    }
}

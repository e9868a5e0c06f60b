/*
 * Edits a user's own tag lists, each of which holds addresses split into three typed collections
 * (statuses, analogs, accumulators). The lists load on the first polling activation. Selecting a
 * list first writes any pending edits of the previous list, then reloads the three collections
 * from the stored addresses and fetches each tag's properties through the API. Additions (dialog,
 * clipboard, aggregator messages) and deletions raise collection events that start a 500 ms
 * debounce timer, which writes the whole current order back. Sorting writes directly instead, and
 * IsBusy keeps loads from scheduling saves.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.ShellServices;
using AutoMapper;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Data;
using Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor;

/// <summary>
/// Handles EventAggregatorTmAddr messages, so an address published elsewhere is highlighted here
/// and added to the selected list (see HandleAsync).
/// </summary>
[SingletonDocument(FactoryId = 509,
    DocumentType = typeof(ITmTagListsEditor),
    FactoryName = $"Редактор пользовательских списков")]
[Export(typeof(ITmTagListsEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmTagListsEditorViewModel :
    AppBaseNs.ShellServices.Document, ITmTagListsEditor, IHandle<AppBaseNs.DataServices.EventAggregatorTmAddr>
{
    private readonly IOikDataApi _api;
    private readonly IInfrastructure _infr;
    private readonly IEventAggregator _eventAggregator;

    private TmTagList _selectedList;

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Activated;

    public override bool IsSystemDocument => true;

    public ITmSideTreeBrowserDocument TmBrowser { get; }

    public IObservableCollection<TmTagList> Lists { get; } = new BindableCollection<TmTagList>();

    public TmTagList SelectedList
    {
        get => _selectedList;
        set
        {
            // Reselecting the same list does nothing, so it neither flushes pending edits nor
            // reloads the collections.
            if (Equals(_selectedList, value))
                return;
            // This must run before the field changes. It snapshots the collections synchronously
            // and stores them under the old list's Id, before OnSelectedListChanged starts
            // clearing them for the new list.
            SavePendingTmTags(_selectedList);
            _selectedList = value;
            // Async void, so this returns at its first await, after the collections are cleared
            // and IsBusy is set; the load finishes later.
            OnSelectedListChanged();
            OnPropertyChanged();
        }
    }

    private TmAddr _highlightedTmAddr;

    /// <summary>
    /// Set only from HandleAsync, to the last address received from the aggregator, even when that
    /// address was not added.
    /// </summary>
    public TmAddr HighlightedTmAddr
    {
        get => _highlightedTmAddr;
        private set
        {
            if (_highlightedTmAddr == value)
                return;
            _highlightedTmAddr = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each collection raises change events into TmTagsCollectionChanged, which is where edits get
    /// persisted.
    /// </summary>
    public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();
    public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();
    public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

    private bool _isBusy;

    /// <summary>
    /// True while lists or tags are loading; while it is set, collection changes schedule no save.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value)
                return;
            _isBusy = value;
            OnPropertyChanged();
        }
    }

    [ImportingConstructor]
    public TmTagListsEditorViewModel(IOikDataApi api, IInfrastructure infr, IEventAggregator eventAggregator)
    {
        _api = api;
        _infr = infr;
        _eventAggregator = eventAggregator;
        DisplayName = "Редактор пользовательских списков";

        // The side tree browser is created here rather than imported; it shares this document's
        // API and aggregator, and it is released in ReleaseManagedResources.
        TmBrowser = new TmSideTreeBrowserViewModel(api, eventAggregator);
        TmBrowser.SetOwnerIsTmTagListsEditor(this);

        Statuses.CollectionChanged += TmTagsCollectionChanged;
        Analogs.CollectionChanged += TmTagsCollectionChanged;
        Accums.CollectionChanged += TmTagsCollectionChanged;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        TmBrowser.Activate();
    }

    protected override void OnDeactivate(bool close)
    {
        TmBrowser.Deactivate(close);
        base.OnDeactivate(close);
    }

    /// <summary>
    /// Lists load only on the first activation, and later activations keep what is shown. The
    /// subscription is renewed on every activation and dropped on deactivation, so addresses
    /// published while polling is off are not added.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
        if (isFirst)
            LoadLists();
        _eventAggregator.SubscribeOnBackgroundThread(this);
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        _eventAggregator.Unsubscribe(this);
    }

    private async void LoadLists()
    {
        IsBusy = true;
        try
        {
            // Lists is cleared only after the fetch succeeds, so a failure keeps the previous
            // entries. IsBusy is reset on both paths because the catch does not rethrow.
            var listDtos = await _infr.DbService.GetOwnTmTagLists();
            Lists.Clear();
            Lists.AddRange(_infr.Mapper.Map<List<TmTagList>>(listDtos));
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
        IsBusy = false;
    }

    private async void OnSelectedListChanged()
    {
        if (SelectedList is null)
            return;

        await LoadCurrentListTmTags();
    }

    public async void AddList()
    {
        var name = string.Empty;
        var isPublic = false;

        // The dialog reports its values through the two callbacks; a false result means cancelled.
        // The public toggle starts off.
        if (await DialogExtensions.TryPromptWithExtraToggleAsync(GetRelevantModalService(), 
                result => name = result,
                extraResult => isPublic = extraResult, 
                "Наименование списка",
                "Общий доступ для всех пользователей",
                false,
                "Добавить список") is false)
            return;

        try
        {
            var newListDto = await _infr.DbService.AddTmTagList(name, isPublic);
            var newList = _infr.Mapper.Map<TmTagList>(newListDto);
            Lists.Add(newList);
            // Selecting the new list flushes the previous list's pending edits and loads the new
            // list's tags.
            SelectedList = newList;
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    public async void UpdateListInfo(TmTagList list)
    {
        var name = string.Empty;
        var isPublic = false;

        // The dialog is prefilled with the list's current public flag and name.
        if (await DialogExtensions.TryPromptWithExtraToggleAsync(GetRelevantModalService(), 
                result => name = result,
                extraResult => isPublic = extraResult, 
                "Наименование списка",
                "Общий доступ для всех пользователей",
                list.IsPublic,
                "Изменить список",
                list.Name) is false)
            return;

        try
        {
            await _infr.DbService.UpdateTmTagListInfo(list.Id, name, isPublic);
            // The local object changes only after the database call succeeds, so a failure leaves
            // the displayed name and flag as they were.
            list.Name = name;
            list.IsPublic = isPublic;
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    public async void DeleteList(TmTagList list)
    {
        try
        {
            // Bindings are looked up first so the confirmation can state how many will go. The
            // count only changes the wording; both branches ask once.
            var schemeBindings = await _infr.DbService.FindTmTagListBindings(list.Id);
            if (schemeBindings.Count > 0)
            {
                var confirmMessage = $"Подтвердите удаление списка \"{list.Name}\". Он участвует в привязках к схемам: {schemeBindings.Count}, они также будут удалены";
                if (await DialogExtensions.ConfirmAsync(GetRelevantModalService(), confirmMessage, "Удалить список") is false)
                    return;
            }
            else
            {
                if (await DialogExtensions.ConfirmAsync(GetRelevantModalService(), $"Подтвердите удаление списка \"{list.Name}\"", "Удалить список") is false)
                    return;
            }

            // The list is deleted first, then each binding in turn. If any call throws, the rest
            // are skipped and the list stays in Lists.
            await _infr.DbService.DeleteTmTagList(list.Id);
            foreach (var bindingId in schemeBindings)
                await _infr.DbService.DeleteBinding(bindingId);
            Lists.Remove(list);
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    private async Task LoadCurrentListTmTags()
    {
        IsBusy = true;

        // With notification off, Clear and AddRange raise no events, and each Refresh below raises
        // a single reset instead of one event per item.
        Statuses.IsNotifying = false;
        Analogs.IsNotifying = false;
        Accums.IsNotifying = false;

        Statuses.Clear();
        Analogs.Clear();
        Accums.Clear();

        try
        {
            var (statusAddrs, analogAddrs, accumAddrs) = await _infr.DbService.GetTmTagListTags(SelectedList.Id);
            // Tags are built from bare addresses, then their properties are filled by three
            // concurrent API calls keyed by ToTma() of each address. ToDictionary throws on a
            // repeated key, which lands in the catch and leaves the collections empty.
            var statuses = statusAddrs.Select(addr => new TmStatus(addr)).ToList();
            var analogs = analogAddrs.Select(addr => new TmAnalog(addr)).ToList();
            var accums = accumAddrs.Select(addr => new TmAccum(addr)).ToList();

            await Task.WhenAll(_api.UpdateStatusesPropertiesAndClassData(statuses.ToDictionary(t => t.TmAddr.ToTma())),
                _api.UpdateAnalogsPropertiesAndClassData(analogs.ToDictionary(t => t.TmAddr.ToTma())),
                _api.UpdateAccumsPropertiesAndClassData(accums.ToDictionary(t => t.TmAddr.ToTma())));

            // Items are added only after their properties are filled, so the view never shows them
            // half-loaded.
            Statuses.AddRange(statuses);
            Analogs.AddRange(analogs);
            Accums.AddRange(accums);
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }

        // Notification is restored before Refresh so the reset events reach the view.
        // TmTagsCollectionChanged ignores resets, and IsBusy is still true.
        Statuses.IsNotifying = true;
        Analogs.IsNotifying = true;
        Accums.IsNotifying = true;

        Statuses.Refresh();
        Analogs.Refresh();
        Accums.Refresh();

        IsBusy = false;
    }

    public async void AddTmAddr()
    {
        List<TmAddr> tmAddrList = null;
        // The dialog may return several addresses. They are added one at a time, and each
        // duplicate gets its own toast.
        if (await DialogExtensions.TryPromptTmAddrOrListAsync(GetRelevantModalService(), result => tmAddrList = result, TmType.None,
                "Введите ТМ-адрес телепараметра", "Добавить в список") is false)
            return;

        foreach (var tmAddr in tmAddrList)
            await TryAddTmAddr(tmAddr);
    }

    public async void AddTmAddrFromClipboard()
    {
        // The clipboard text must parse as a single address; otherwise only an informational toast
        // appears.
        if (TmAddr.TryParse(System.Windows.Clipboard.GetText(), out var tmAddr) is false)
        {
            ShowToast("Буфер обмена не содержит ТМ-адрес");
            return;
        }

        await TryAddTmAddr(tmAddr);
    }

    public async void SortTmTagsByName()
    {
        if (await DialogExtensions.ConfirmAsync(GetRelevantModalService(), "Телепараметры из списка будут отсортированы по наименованию, текущий порядок будет потерян",  "Подтвердить сортировку") is false)
            return;

        // Suppressing notifications keeps Clear and AddRange from starting a debounce save; the
        // save happens once at the end instead. OrderBy is stable, so tags with equal names keep
        // their relative order.
        Statuses.IsNotifying = false;
        Analogs.IsNotifying = false;
        Accums.IsNotifying = false;

        var copyStatuses = Statuses.ToList();
        Statuses.Clear();
        Statuses.AddRange(copyStatuses.OrderBy(tm => tm.Name));

        var copyAnalogs = Analogs.ToList();
        Analogs.Clear();
        Analogs.AddRange(copyAnalogs.OrderBy(tm => tm.Name));

        var copyAccums = Accums.ToList();
        Accums.Clear();
        Accums.AddRange(copyAccums.OrderBy(tm => tm.Name));

        Statuses.IsNotifying = true;
        Analogs.IsNotifying = true;
        Accums.IsNotifying = true;

        Statuses.Refresh();
        Analogs.Refresh();
        Accums.Refresh();

        await SaveCurrentListTmTags();
    }

    public async void SortTmTagsByTmAddr()
    {
        if (await DialogExtensions.ConfirmAsync(GetRelevantModalService(), "Телепараметры из списка будут отсортированы по ТМ-адресам, текущий порядок будет потерян",  "Подтвердить сортировку") is false)
            return;

        Statuses.IsNotifying = false;
        Analogs.IsNotifying = false;
        Accums.IsNotifying = false;

        // Same sequence as SortTmTagsByName, but ordered by address.
        var copyStatuses = Statuses.ToList();
        Statuses.Clear();
        Statuses.AddRange(copyStatuses.OrderBy(tm => tm.TmAddr));

        var copyAnalogs = Analogs.ToList();
        Analogs.Clear();
        Analogs.AddRange(copyAnalogs.OrderBy(tm => tm.TmAddr));

        var copyAccums = Accums.ToList();
        Accums.Clear();
        Accums.AddRange(copyAccums.OrderBy(tm => tm.TmAddr));

        Statuses.IsNotifying = true;
        Analogs.IsNotifying = true;
        Accums.IsNotifying = true;

        Statuses.Refresh();
        Analogs.Refresh();
        Accums.Refresh();

        await SaveCurrentListTmTags();
    }

    public async void DeleteTmTag(TmTag tmTag)
    {
        if (await DialogExtensions.ConfirmAsync(GetRelevantModalService(), $"Подтвердите удаление из списка \"{tmTag.Name}\"",  "Удалить из списка") is false)
            return;

        // Removal raises a Remove event, so the change is saved through the debounce timer rather
        // than here. A tag of any other type is left unchanged.
        switch (tmTag)
        {
            case TmStatus status:
                Statuses.Remove(status);
                break;
            case TmAnalog analog:
                Analogs.Remove(analog);
                break;
            case TmAccum accum:
                Accums.Remove(accum);
                break;
        }
    }

    /// <summary>
    /// Writes the current order of all three collections under the selected list's Id. The sort
    /// methods and the debounce timer call it.
    /// </summary>
    private async Task SaveCurrentListTmTags()
    {
        try
        {
            await _infr.DbService.UpdateTmTagListTags(SelectedList.Id,
                Statuses.Select(tm => tm.TmAddr),
                Analogs.Select(tm => tm.TmAddr),
                Accums.Select(tm => tm.TmAddr));
            ShowToast("Изменения пользовательского списка сохранены");
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Returns false without touching anything when no list is selected. A false result from
    /// ExecuteAddTmAddr produces an informational toast.
    /// </summary>
    private async Task<bool> TryAddTmAddr(TmAddr tmAddr)
    {
        if (SelectedList is null)
        {
            ShowToastError("Не выбран пользовательский список для добавления");
            return false;
        }

        var added = await ExecuteAddTmAddr(tmAddr);
        if (added is false)
        {
            ShowToast($"Пользовательский список уже содержит адрес {tmAddr}");
            return false;
        }

        return true;
    }

    private async Task<bool> ExecuteAddTmAddr(TmAddr tmAddr)
    {
        // Routes by address type: TS goes to Statuses, TI to Analogs, TR to Accums. Duplicates are
        // checked by Equals within the matching collection only, and any other type adds nothing.
        switch (tmAddr.Type)
        {
            case TmType.TS:
            {
                if (Statuses.Any(tm => tm.TmAddr.Equals(tmAddr)))
                    return false;

                var tm = new TmStatus(tmAddr);
                // Properties are fetched before Add, so the Add event that schedules the save
                // fires for a filled tag.
                await _api.UpdateTagPropertiesAndClassData(tm);
                Statuses.Add(tm);
                return true;
            }
            case TmType.TI:
            {
                if (Analogs.Any(tm => tm.TmAddr.Equals(tmAddr)))
                    return false;

                var tm = new TmAnalog(tmAddr);
                await _api.UpdateTagPropertiesAndClassData(tm);
                Analogs.Add(tm);
                return true;
            }
            case TmType.TR:
            {
                if (Accums.Any(tm => tm.TmAddr.Equals(tmAddr)))
                    return false;

                var tm = new TmAccum(tmAddr);
                await _api.UpdateTagPropertiesAndClassData(tm);
                Accums.Add(tm);
                return true;
            }
            default:
                return false;
        }
    }

    public async Task HandleAsync(AppBaseNs.DataServices.EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
        // The highlight is set before the add attempt, so an address already in the list is still
        // highlighted.
        HighlightedTmAddr = ea.TmAddr;
        await TryAddTmAddr(ea.TmAddr);
    }

    private void TmTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Clear and Refresh raise Reset, which falls outside the handled actions, and loads are
        // also blocked by IsBusy. Only user edits reach the timer.
        if (IsBusy)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Move:
                RunCollectionChangedTimer();
                break;
        }
    }

    /// <summary>
    /// Non-null while a debounced save is pending. SavePendingTmTags clears it to cancel that save.
    /// </summary>
    private PeriodicTimer _collectionChangedTimer;
    private async void RunCollectionChangedTimer()
    {
        // A pending window is not extended. For example, changes at 0, 200 and 450 ms produce one
        // save at about 500 ms, while a change at 600 ms opens a new window.
        if (_collectionChangedTimer is not null)
            return;

        var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));
        _collectionChangedTimer = timer;
        
        // The loop runs only once. After the first tick it disposes the timer, clears the field
        // and saves, so the next collection change starts a new debounce window.
        while (await timer.WaitForNextTickAsync())
        {
            timer.Dispose();
            // SavePendingTmTags disposes the timer and nulls the field when the selection changes.
            // Disposal makes WaitForNextTickAsync return false, and this identity check stops a
            // loop whose timer has been replaced, so neither saves to the newly selected list.
            if (_collectionChangedTimer != timer)
                break;
            _collectionChangedTimer = null;
            await SaveCurrentListTmTags();
            break;
        }
    }

    /// <summary>
    /// Flushes a pending debounced save at once for the list being left. With no save pending,
    /// nothing is written. With a null list, the timer is only cancelled.
    /// </summary>
    private async void SavePendingTmTags(TmTagList list)
    {
        if (_collectionChangedTimer is null)
            return;
        _collectionChangedTimer.Dispose();
        _collectionChangedTimer = null;
        if (list is null)
            return;

        // These snapshots are taken synchronously before the first await, so they hold the old
        // list's tags even though the caller goes on to clear the collections.
        var statusAddrs = Statuses.Select(tm => tm.TmAddr).ToList();
        var analogAddrs = Analogs.Select(tm => tm.TmAddr).ToList();
        var accumAddrs = Accums.Select(tm => tm.TmAddr).ToList();
        try
        {
            await _infr.DbService.UpdateTmTagListTags(list.Id, statusAddrs, analogAddrs, accumAddrs);
            ShowToast("Изменения пользовательского списка сохранены");
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// The browser was created in the constructor, so its final disposal happens here before the
    /// base release.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        (TmBrowser as IDocumentBase)?.FinalDispose();
        base.ReleaseManagedResources();
    }
}

/*
 * Shows the telemetry tags of a chosen user-defined tag list, as statuses, analogs and
 * accumulators, and keeps their values current. On the first polling activation the lists are
 * loaded from the database, and the saved or first list is selected. Each selection clears the
 * three collections, reloads the list's addresses, fills in properties and values through the data
 * API, then publishes them. A version counter drops results from selections the user has already
 * left. While polling is active, the optional auto-update runs a background loop that refreshes
 * values every UpdateInterval milliseconds. Incoming EventAggregatorTmAddr messages set the
 * highlighted address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.HotKeys;
using Caliburn.Micro;
using Tin.Core.Commands;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagLists;

[RegularDocument(FactoryId = FactoryIds.TmTagLists, DocumentType = typeof(ITmTagListsDocument), FactoryName = "Пользовательские списки", IconKey = "|TabTmTagLists")]
[Export(typeof(ITmTagListsDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmTagListsDocumentViewModel :
    Document, ITmTagListsDocument, IHandle<EventAggregatorTmAddr>
{
    private readonly IOikDataApi _api;
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly IEventAggregator _eventAggregator;
    private readonly ITmAnalogService _tmAnalogService;

    /// <summary>
    /// Pause in milliseconds between auto-update refreshes, so values are re-read about every 2
    /// seconds.
    /// </summary>
    private const int UpdateInterval = 2000;

    [ImportingConstructor]
    public TmTagListsDocumentViewModel(
        IOikDataApi api,
        IShell shell,
        IInfrastructure infr,
        IEventAggregator eventAggregator,
        ITmAnalogService tmAnalogService)
    {
        _api = api;
        _shell = shell;
        _infr = infr;
        _eventAggregator = eventAggregator;
        _tmAnalogService = tmAnalogService;
        // Registers this document as the owner for the analog service before any of its dialogs
        // are opened through OpenAlarms or UpdateAnalogTechParameters.
        _tmAnalogService.SetOwner(this);
        DisplayName = "Пользовательские списки";
        // Read once at construction; a later change to the user setting does not affect an open
        // document.
        IsTmAddrVisible = _infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
        UpdateCommand = new RelayCommand(_ => UpdateTagsValues());
    }

    private TmTagList? _selectedList;
    public TmTagList? SelectedList
    {
        get => _selectedList;
        set
        {
            // Re-selecting the same list does not reload its tags.
            if (Equals(_selectedList, value))
                return;
            _selectedList = value;
            OnSelectedListChanged();
            OnPropertyChanged(nameof(SelectedList));
        }
    }

    public IObservableCollection<TmTagList> Lists { get; } = new BindableCollection<TmTagList>();

    public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

    public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

    public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

    public bool IsTmAddrVisible { get; }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value)
                return;
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }


    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                return;
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }

    /// <summary>
    /// Computed from the three collections, so changing them does not notify bindings; LoadListTags
    /// raises the notification itself after filling them.
    /// </summary>
    public bool HasAnyTags => Statuses.Count > 0 || Analogs.Count > 0 || Accums.Count > 0;

    private ICommand UpdateCommand { get; }

    private bool _isAutoUpdateTagsValuesToggled;
    public bool IsAutoUpdateTagsValuesToggled
    {
        get => _isAutoUpdateTagsValuesToggled;
        set
        {
            if (_isAutoUpdateTagsValuesToggled == value)
                return;
            _isAutoUpdateTagsValuesToggled = value;
            OnIsAutoUpdateTagsValuesToggledChanged();
            OnPropertyChanged(nameof(IsAutoUpdateTagsValuesToggled));
        }
    }

    private UpdateService? _updateService;

    private Guid _initialListId;
    /// <summary>
    /// Set only while CustomizeImpl applies a saved context, so restoring the toggle does not start
    /// the loop before polling begins; OnPollingActivated starts it then.
    /// </summary>
    private bool _isApplyingContext;
    public void OnIsAutoUpdateTagsValuesToggledChanged()
    {
        if (_isApplyingContext)
            return;
        if (IsAutoUpdateTagsValuesToggled)
        {
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }
        else
        {
            _updateService.StopAsync();
        }
    }

    public override bool UseCustomization
    {
        get => true;
    }

    protected override object? CreateSerializationDocumentContext()
    {
        // With no list selected, nothing is saved, so a restored document falls back to the first
        // list.
        if (SelectedList == null)
            return null;
        return new TmTagListsContext
        {
            Id = SelectedList.Id,
            IsAutoUpdateTagsValuesToggled = IsAutoUpdateTagsValuesToggled
        };
    }

    protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object? documentContext)
    {
        if (documentContext is TmTagListsContext ctx)
        {
            _isApplyingContext = true;
            // Kept until the lists arrive; SelectTheNeededList uses it once LoadLists has filled
            // Lists.
            _initialListId = ctx.Id;
            IsAutoUpdateTagsValuesToggled = ctx.IsAutoUpdateTagsValuesToggled;
            _isApplyingContext = false;
        }
    }
    protected override IList<HotKeyPresentation> CreateHotKeys() => 
        [
            HotKeyPresentation.Create(Key.F5, UpdateCommand, "Обновить текущие значения"),
        ]; 

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.DataSource;

    private TmAddr _highlightedTmAddr;
    public TmAddr HighlightedTmAddr
    {
        get => _highlightedTmAddr;
        private set
        {
            if (_highlightedTmAddr == value)
                return;

            _highlightedTmAddr = value;
            OnPropertyChanged(nameof(HighlightedTmAddr));
        }
    }

    public override Type? SerializableContextType { get; } = typeof(TmTagListsContext);

    protected override void OnPollingActivated(bool isFirst)
    {
        // Lists are fetched only on the first activation; later activations keep the loaded lists
        // and selection.
        if (isFirst)
            LoadLists();

        // Address highlighting is received only while polling is active, and is unsubscribed in
        // OnPollingDeactivated.
        _eventAggregator.SubscribeOnBackgroundThread(this);
        if (IsAutoUpdateTagsValuesToggled)
        {
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        _eventAggregator.Unsubscribe(this);
        _updateService?.StopAsync();
    }

    /// <summary>
    /// Runs as async void, so a failure of the database call is shown as the error message and
    /// IsBusy is reset.
    /// </summary>
    private async void LoadLists()
    {
        IsBusy = true;
        var dtos = await LoadListDtosSafe();
        if (dtos == null)
            return;
        Lists.Clear();

        // Clearing and refilling happens only after a successful fetch, so a failed fetch leaves
        // any earlier lists in place.
        Lists.AddRange(dtos.Select(dto => dto.MapToEntity()));

        // An empty string clears an earlier message rather than setting a new one.
        ErrorMessage = Lists.Count == 0 ? "Пользовательские списки отсутствуют" : "";
        IsBusy = false;

        SelectTheNeededList();
    }

    private async Task<IEnumerable<TmTagListDto>?> LoadListDtosSafe()
    {
        try
        {
            return await _infr.DbService.GetOwnAndForeignTmTagLists();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            IsBusy = false;
            return null;
        }
    }

    /// <summary>
    /// Prefers the list saved in the document context and falls back to the first list. For
    /// example, with lists A and B and a saved id of B, B is selected. If the saved id matches
    /// neither, A is selected. With no lists, SelectedList stays null.
    /// </summary>
    private void SelectTheNeededList()
    {
        if (_initialListId != Guid.Empty)
        {
            SelectedList = Lists.FirstOrDefault(l => l.Id == _initialListId);
        }

        if (SelectedList == null)
        {
            SelectedList = Lists.FirstOrDefault();
        }
    }

    private async void OnSelectedListChanged()
    {
        if (SelectedList == null)
            return;

        DisplayName = SelectedList.Name;
        // LoadListTags increments _listTagsVersion before its first await, so the value read on
        // the next line is this call's version.
        var loading = LoadListTags(SelectedList.Id);
        var version = _listTagsVersion;
        try
        {
            await loading;
        }
        catch (Exception ex)
        {
            // An error from a load the user has since replaced is ignored, so it cannot overwrite
            // the state of the newer selection.
            if (version != _listTagsVersion)
                return;
            ErrorMessage = ex.Message;
            IsBusy = false;
        }
    }

    private int _listTagsVersion;

    /// <summary>
    /// Uses a version stamp against overlapping selections. If list 1 takes version 1 and list 2 is
    /// selected before its query returns, list 2 takes version 2. When list 1's results arrive, 1
    /// differs from 2, so they are discarded before reaching the collections.
    /// </summary>
    private async Task LoadListTags(Guid listId)
    {
        var version = ++_listTagsVersion;
        IsBusy = true;

        // Cleared before the first await, so the previous list's tags vanish at once instead of
        // staying beside the loading indicator.
        Statuses.Clear();
        Analogs.Clear();
        Accums.Clear();

        var (statusAddrs, analogAddrs, accumAddrs) = await _infr.DbService.GetTmTagListTags(listId);
        if (version != _listTagsVersion)
            return;

        var statuses = statusAddrs.Select(addr => new TmStatus(addr)).ToList();
        var analogs = analogAddrs.Select(addr => new TmAnalog(addr)).ToList();
        var accums = accumAddrs.Select(addr => new TmAccum(addr)).ToList();

        // Property, class data and current values for the three kinds are requested together. The
        // dictionaries are keyed by ToTma, so if two tags in the list give the same key,
        // ToDictionary throws. The exception reaches OnSelectedListChanged, which shows it as the
        // error message.
        await Task.WhenAll(
            _api.UpdateStatusesPropertiesAndClassData(statuses.ToDictionary(t => t.TmAddr.ToTma())),
            _api.UpdateAnalogsPropertiesAndClassData(analogs.ToDictionary(t => t.TmAddr.ToTma())),
            _api.UpdateAccumsPropertiesAndClassData(accums.ToDictionary(t => t.TmAddr.ToTma())),

            _api.UpdateStatuses(statuses),
            _api.UpdateAnalogs(analogs),
            _api.UpdateAccums(accums));

        // Checked a second time because another selection may have started while the API calls
        // were running.
        if (version != _listTagsVersion)
            return;

        Statuses.AddRange(statuses);
        Analogs.AddRange(analogs);
        Accums.AddRange(accums);

        NotifyOfPropertyChange(() => HasAnyTags);

        ErrorMessage = !HasAnyTags ? "Пользовательский список пустой" : "";
        IsBusy = false;
    }

    /// <summary>
    /// Each collection is snapshotted with ToList before its await. The three kinds are refreshed
    /// one after another, in the order statuses, analogs, accumulators. Both the F5 hotkey and the
    /// auto-update loop use this method.
    /// </summary>
    public async void UpdateTagsValues()
    {
        await _api.UpdateStatuses(Statuses.ToList());
        await _api.UpdateAnalogs(Analogs.ToList());
        await _api.UpdateAccums(Accums.ToList());
    }

    public void OpenEditor()
    {
        var docContext = new TmTagListsContext
        {
            Id = SelectedList?.Id ?? Guid.Empty,
            IsAutoUpdateTagsValuesToggled = IsAutoUpdateTagsValuesToggled
        };

        // The editor replaces this document in the same tab, receiving the current list and
        // auto-update state as its context.
        _shell.OpenDocumentInThisTab(
            TryGetWorkspaceHolder(),
            VarKeys.TmTagListsEditor,
            null,
            docContext);
    }

    public void OpenChart(TmTag tmTag)
    {
        _shell.OpenChartInNewTab(tmTag.TmAddr);
    }

    public async void OpenReport(TmTag tmTag)
    {
        await _shell.OpenReportInNewTab(tmTag.TmAddr);
    }

    public void OpenEventsArchive(TmTag tmTag)
    {
        _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
    }

    public void CopyNameToClipboard(TmTag tmTag)
    {
        Clipboard.SetText(tmTag.Name);
        ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
    }

    public void CopyTmAddrToClipboard(TmTag tmTag)
    {
        Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

    public async void AddToQuickList(TmTag tmTag)
    {
        await _shell.AddToQuickTmTagList(tmTag.TmAddr);
    }

    public async void OpenAlarms(TmAnalog tmAnalog)
    {
        await _tmAnalogService.OpenAlarms(tmAnalog, null);
    }

    public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
    {
        await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog, null);
    }

    public async void UseForQuickBinding(TmTag tmTag)
    {
        // Broadcasts the address and name to subscribers, including this document's own
        // HandleAsync, which highlights it.
        await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr
        {
            TmAddr = tmTag.TmAddr,
            Name = tmTag.Name,
        });

        ShowToast("Адрес будет использован для привязки на схеме");
    }

    public void OpenEventsArchiveForAllTags()
    {
        // Accumulators are left out of the events archive and the chart, while
        // OpenReportForAllTags includes them.
        var tmAddrs = GetAllTagsWithoutAccumsAddresses();

        _shell.OpenEventsArchiveInNewTab(tmAddrs);
    }

    public void OpenChartForAllTags()
    {
        var tmAddrs = GetAllTagsWithoutAccumsAddresses();

        _shell.OpenChartInNewTab(tmAddrs);
    }

    public void OpenReportForAllTags()
    {
        var tmAddrs = GetAllTagsAddresses();

        _shell.OpenReportInNewTab(tmAddrs);
    }

    private List<TmAddr> GetAllTagsAddresses()
    {
        // Addresses come in collection order: statuses first, then analogs, then accumulators.
        return Statuses.Select(tag => tag.TmAddr)
            .Concat(Analogs.Select(tag => tag.TmAddr))
            .Concat(Accums.Select(tag => tag.TmAddr))
            .ToList();
    }

    private List<TmAddr> GetAllTagsWithoutAccumsAddresses()
    {
        return Statuses.Select(tag => tag.TmAddr)
            .Concat(Analogs.Select(tag => tag.TmAddr))
            .ToList();
    }

    public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
        // Any subscriber's published address becomes the highlighted one, including addresses sent
        // by other documents.
        HighlightedTmAddr = ea.TmAddr;
        return Task.CompletedTask;
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() =>
        new TmTagListsTools(this);

    /// <summary>
    /// Background loop for auto-update, created anew each time auto-update starts or polling
    /// resumes with the toggle on.
    /// </summary>
    private class UpdateService(TmTagListsDocumentViewModel owner) : BackgroundService
    {
        private readonly TmTagListsDocumentViewModel _owner = owner;

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Called without awaiting, so the delay counts from the start of a refresh, not
                // its end.
                _owner.UpdateTagsValues();
                // Cancelling the token ends the delay early with OperationCanceledException, which
                // ends the loop.
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }
}

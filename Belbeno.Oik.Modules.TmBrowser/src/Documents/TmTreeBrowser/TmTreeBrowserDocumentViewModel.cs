/*
 * Shows telemetry as a tree: channels, then the RTUs of a chosen channel, then one kind of tag
 * (statuses, analogs or accums) of a chosen RTU, each fetched from IOikDataApi into bindable
 * collections. Three check flags act as a radio group: checking one clears the other two and
 * reloads the tags. UpdateTagsValues refreshes the values of whichever kind is checked, on F5 or
 * every 2000 ms through the nested UpdateService while auto update is on. Event subscription and
 * the update loop exist only between polling activation and deactivation. Per-tag actions go to
 * the shell, the analog service, the clipboards or the event aggregator, and incoming address
 * events set HighlightedTmAddr.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTreeBrowser;

/// <summary>
/// Обозреватель БД телеметрии в стиле дерева
/// </summary>
[Export(typeof(ITmTreeBrowserDocument))]
[RegularDocument(
    DocumentType = typeof(ITmTreeBrowserDocument),
    FactoryId = FactoryIds.TmTreeBrowser,
    FactoryName = "База данных телеметрии",
    IconKey = "|TabTmTree")]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmTreeBrowserDocumentViewModel : Document, ITmTreeBrowserDocument,
    IHandle<EventAggregatorTmAddr>
{
    #region DI

    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAppClipboard _appClipboard;
    private readonly ITmAnalogService _tmAnalogService;

    #endregion

    #region Public properties

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Deferred;

    public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();

    public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

    public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

    public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

    public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

    /// <summary>
    /// Setting a new channel raises only IsRtusContainerVisible and itself; it does not reload
    /// Rtus, so LoadRtus has to be called separately.
    /// </summary>
    public TmChannel SelectedChannel
    {
        get => _selectedChannel;
        set
        {
            if (Equals(_selectedChannel, value)) return;
            _selectedChannel = value;
            OnPropertyChanged(nameof(IsRtusContainerVisible));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// As with SelectedChannel, a new RTU only raises visibility and itself; LoadTags has to be
    /// called separately to refill the tag lists.
    /// </summary>
    public TmRtu SelectedRtu
    {
        get => _selectedRtu;
        set
        {
            if (Equals(_selectedRtu, value)) return;
            _selectedRtu = value;
            OnPropertyChanged(nameof(IsTagsContainerVisible));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read once from the user settings in the constructor; a later change of the setting does not
    /// reach an open document.
    /// </summary>
    public bool IsTmAddrVisible { get; }

    public bool IsRtusContainerVisible => SelectedChannel != null;
    public bool IsTagsContainerVisible => SelectedRtu != null;

    /// <summary>
    /// Switching on builds and starts a new UpdateService; switching off stops the current one.
    /// </summary>
    public bool IsAutoUpdateTagsValuesToggled
    {
        get => _isAutoUpdateTagsValuesToggled;
        set
        {
            if (_isAutoUpdateTagsValuesToggled == value) return;
            _isAutoUpdateTagsValuesToggled = value;
            OnIsAutoUpdateTagsValuesToggledChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The field is written before the change handler runs, so the handler and the LoadTags it
    /// calls already see the new value.
    /// </summary>
    public bool IsStatusesChecked
    {
        get => _isStatusesChecked;
        set
        {
            if (_isStatusesChecked == value) return;
            _isStatusesChecked = value;
            OnIsStatusesCheckedChanged();
            OnPropertyChanged();
        }
    }

    public bool IsAnalogsChecked
    {
        get => _isAnalogsChecked;
        set
        {
            if (_isAnalogsChecked == value) return;
            _isAnalogsChecked = value;
            OnIsAnalogsCheckedChanged();
            OnPropertyChanged();
        }
    }

    public bool IsAccumsChecked
    {
        get => _isAccumsChecked;
        set
        {
            if (_isAccumsChecked == value) return;
            _isAccumsChecked = value;
            OnIsAccumsCheckedChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Written only by HandleAsync from received address events; the setter is private.
    /// </summary>
    public TmAddr HighlightedTmAddr
    {
        get => _highlightedTmAddr;
        private set
        {
            if (_highlightedTmAddr == value) return;
            _highlightedTmAddr = value;
            OnPropertyChanged();
        }
    }

    private ICommand RefreshCommand { get; }
    private ICommand UpdateTagsValuesCommand { get; }

    #endregion

    #region Fields

    private TmChannel _selectedChannel;
    private TmRtu _selectedRtu;
    private bool _isAutoUpdateTagsValuesToggled;
    private UpdateService _updateService;
    /// <summary>
    /// Milliseconds that UpdateService waits between two value requests.
    /// </summary>
    private const int UpdateInterval = 2000;
    private bool _isStatusesChecked;
    private bool _isAnalogsChecked;
    private bool _isAccumsChecked;
    private TmAddr _highlightedTmAddr;

    #endregion

    #region Constructors

    [ImportingConstructor]
    public TmTreeBrowserDocumentViewModel(IOikDataApi api, IShell shell, IEventAggregator eventAggregator,
        IInfrastructure infr, IAppClipboard appClipboard, ITmAnalogService tmAnalogService)
    {
        _api = api;
        _shell = shell;
        _eventAggregator = eventAggregator;
        _appClipboard = appClipboard;
        _tmAnalogService = tmAnalogService;

        // Registers this document with the analog service before any OpenAlarms or
        // UpdateAnalogTechParameters call can arrive.
        _tmAnalogService.SetOwner(this);

        DisplayName = "База телеметрии";
        // This raises OnIsStatusesCheckedChanged, which clears the other two flags and calls
        // LoadTags. With no RTU selected yet, that only empties the three collections.
        IsStatusesChecked = true;
        IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;

        // Reloads only the channel list. F5 is bound to UpdateTagsValuesCommand, which refreshes
        // tag values instead.
        RefreshCommand = new RelayCommand(_ => { LoadChannels(); });
        UpdateTagsValuesCommand = new RelayCommand(_ => { UpdateTagsValues(); });
    }

    #endregion

    #region Events processing

    /// <summary>
    /// Acts only when the flag becomes true. Clearing it from another handler does nothing here, so
    /// each switch triggers exactly one LoadTags.
    /// </summary>
    public void OnIsStatusesCheckedChanged()
    {
        if (IsStatusesChecked)
        {
            IsAnalogsChecked = false;
            IsAccumsChecked = false;
            LoadTags();
        }
    }

    /// <summary>
    /// Example: checking analogs sets statuses and accums to false, and their handlers do nothing
    /// on false. Then LoadTags empties all lists and fetches the analogs.
    /// </summary>
    public void OnIsAnalogsCheckedChanged()
    {
        if (IsAnalogsChecked)
        {
            IsStatusesChecked = false;
            IsAccumsChecked = false;
            LoadTags();
        }
    }

    public void OnIsAccumsCheckedChanged()
    {
        if (IsAccumsChecked)
        {
            IsStatusesChecked = false;
            IsAnalogsChecked = false;
            LoadTags();
        }
    }

    public void OnIsAutoUpdateTagsValuesToggledChanged()
    {
        if (IsAutoUpdateTagsValuesToggled)
        {
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }
        else
            _updateService.StopAsync();
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Channels load on the first activation only. Later activations keep the list and just
    /// resubscribe, and they restart the update loop if auto update is on.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
        if (isFirst)
            LoadChannels();

        // Handlers run on a background thread; HandleAsync only assigns a property.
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
        // The ?. covers deactivation when auto update was never switched on and no service exists
        // yet.
        _updateService?.StopAsync();
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new TmTreeBrowserTools(this);

    protected override System.Collections.Generic.IList<HotKeyPresentation> CreateHotKeys() => new[]
    {
        HotKeyPresentation.Create(System.Windows.Input.Key.F5, UpdateTagsValuesCommand,
            "Обновить текущие значения")
    };

    public override System.Collections.Generic.IList<ItemBase> CollectToolMenu() =>
        new System.Collections.Generic.List<ItemBase>
        {
            new CommandItem
            {
                // Menu entry for RefreshCommand, which reloads the channel list rather than the
                // tag values.
                DisplayName = "Обновить номенклатуру базы телеметрии",
                Command = RefreshCommand,
                BelbenoGlyph = 'G'
            },
        };

    #endregion

    #region Public methods

    /// <summary>
    /// Фоновый запрос текущих значений сетевых параметров
    /// </summary>
    public async void UpdateTagsValues()
    {
        // Sends a snapshot list of the kind that is shown. If no flag is checked, nothing is
        // requested.
        if (IsStatusesChecked)
            await _api.UpdateStatuses(Statuses.ToList());
        else if (IsAnalogsChecked)
            await _api.UpdateAnalogs(Analogs.ToList());
        else if (IsAccumsChecked)
            await _api.UpdateAccums(Accums.ToList());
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

    /// <summary>
    /// Copies plain text only; unlike CopyTmAddrToClipboard, it leaves the in-app clipboard
    /// untouched.
    /// </summary>
    public void CopyNameToClipboard(TmTag tmTag)
    {
        System.Windows.Clipboard.SetText(tmTag.Name);
        ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
    }

    public void CopyTmAddrToClipboard(TmTag tmTag)
    {
        // Puts the address into the system clipboard in the app's own data format and also sets
        // the in-app clipboard tag, so both paste routes get it.
        System.Windows.Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        _appClipboard.TmTag = tmTag;
        ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

    public async void OpenAlarms(TmAnalog tmAnalog)
    {
        await _tmAnalogService.OpenAlarms(tmAnalog);
    }

    public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
    {
        await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog);
    }

    public async void UseForQuickBinding(TmTag tmTag)
    {
        // Awaited before the toast, so the message shows only after the event has been handed to
        // the aggregator.
        await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr
        {
            TmAddr = tmTag.TmAddr,
            Name = tmTag.Name,
        });
        ShowToast("Адрес будет использован для привязки на схеме");
    }

    public async void AddToQuickList(TmTag tmTag)
    {
        await _shell.AddToQuickTmTagList(tmTag.TmAddr);
    }

    public async void LoadChannels()
    {
        // Cleared before the await, so the list stays empty while the request runs. A null result
        // adds nothing.
        Channels.Clear();
        Channels.AddRange(await _api.GetTmTreeChannels() ?? Array.Empty<TmChannel>());
    }

    public async void LoadRtus()
    {
        Rtus.Clear();
        // Rtus is cleared even when no channel is selected, so deselecting a channel leaves an
        // empty list.
        if (SelectedChannel == null) return;
        Rtus.AddRange(await _api.GetTmTreeRtus(SelectedChannel.ChannelId) ?? Array.Empty<TmRtu>());
    }

    public async void LoadTags()
    {
        // All three lists are emptied first, so switching kinds never leaves rows of the previous
        // kind behind. The query uses the RTU's own ChannelId and RtuId, not SelectedChannel.
        Statuses.Clear();
        Analogs.Clear();
        Accums.Clear();
        if (SelectedRtu == null) return;
        if (IsStatusesChecked)
            Statuses.AddRange(await _api.GetTmTreeStatuses(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmStatus>());
        else if (IsAnalogsChecked)
            Analogs.AddRange(await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmAnalog>());
        else if (IsAccumsChecked)
            Accums.AddRange(await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmAccum>());
    }

    /// <summary>
    /// No async work is done here, so a completed task is returned.
    /// </summary>
    public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
        HighlightedTmAddr = ea.TmAddr;
        return Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Value refresh loop that the auto update toggle and polling activation start and stop.
    /// </summary>
    private class UpdateService : BackgroundService
    {
        private readonly TmTreeBrowserDocumentViewModel _owner;

        public UpdateService(TmTreeBrowserDocumentViewModel owner)
        {
            _owner = owner;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Each pass starts UpdateTagsValues without awaiting it and then waits UpdateInterval.
            // The wait therefore does not depend on the request finishing. Cancelling the token
            // makes Task.Delay throw, which ends the loop.
            while (!stoppingToken.IsCancellationRequested)
            {
                _owner.UpdateTagsValues();
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }
}

/*
 * Browses telemetry in three levels: channels, then the selected channel's RTUs, then that RTU's
 * statuses, analogs or accumulators. Channels load on the first polling activation or through the
 * tool-menu Refresh command, and RTUs and tags are fetched by LoadRtus and LoadTags. Three check
 * flags choose the tag kind; checking one clears the other two and reloads the tags, so only one
 * list is filled. F5, or an optional loop that repeats every two seconds while polling is active,
 * pushes the current list to the API for a value update. Tag actions open tabs, copy to the
 * clipboard or publish an address, and received addresses set HighlightedTmAddr.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTreeBrowser;

[RegularDocument(FactoryId = 500, DocumentType = typeof(ITmTreeBrowser), FactoryName = "База данных телеметрии", IconKey = "|TabTmTree")]
[Export(typeof(ITmTreeBrowser))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmTreeBrowserViewModel : Document, ITmTreeBrowser, IHandle<EventAggregatorTmAddr>
  {
  private readonly IShell _shell;
  private readonly IOikDataApi _api;
  private readonly IEventAggregator _eventAggregator;
  private readonly IAppClipboard _appClipboard;
  /// <summary>
  /// Set once in OnViewAttached and returned by GetView, so the same view instance is reused;
  /// attaching a different view afterwards throws.
  /// </summary>
  private ITmTreeBrowserView _view;
  private TmChannel _selectedChannel;
  private TmRtu _selectedRtu;
  private bool _isAutoUpdateTagsValuesToggled;
  private bool _isStatusesChecked;
  private bool _isAnalogsChecked;
  private bool _isAccumsChecked;
  private TmAddr _highlightedTmAddr;

  [ImportingConstructor]
  public TmTreeBrowserViewModel(IOikDataApi api, IShell shell, IEventAggregator eventAggregator,
    IInfrastructure infr, IAppClipboard appClipboard)
    {
    _api = api;
    _shell = shell;
    _eventAggregator = eventAggregator;
    _appClipboard = appClipboard;
    DisplayName = "База телеметрии";
    // Going through the property runs OnIsStatusesCheckedChanged, which calls LoadTags; with no
    // RTU selected yet, that only clears the lists.
    IsStatusesChecked = true;
    IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
    RefreshCommand = new RelayCommand(_ => LoadChannels());
    UpdateTagsValuesCommand = new RelayCommand(_ => UpdateTagsValues());
    }

  public override PollingStartApproach PollingStartApproach => PollingStartApproach.ConnectionChanged;
  public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();

  public TmChannel SelectedChannel 
    { 
    get => _selectedChannel;
    set 
      { 
      if (Equals(_selectedChannel, value)) return;
      _selectedChannel = value;
      // The visibility flag is derived from SelectedChannel, so its change is raised here; this
      // setter does not load RTUs itself.
      OnPropertyChanged(nameof(IsRtusContainerVisible));
      OnPropertyChanged(nameof(SelectedChannel));
      } 
    }

  public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

  public TmRtu SelectedRtu
    {
    get => _selectedRtu;
    set
      {
      if (Equals(_selectedRtu, value)) return;
      _selectedRtu = value;
      OnPropertyChanged(nameof(IsTagsContainerVisible));
      OnPropertyChanged(nameof(SelectedRtu));
      }
    }

  public bool IsTmAddrVisible { get; }

  public bool IsRtusContainerVisible => SelectedChannel != null;

  public bool IsTagsContainerVisible => SelectedRtu != null;

  public bool IsAutoUpdateTagsValuesToggled
    {
    get => _isAutoUpdateTagsValuesToggled;
    set
      {
      if (_isAutoUpdateTagsValuesToggled == value) return;
      _isAutoUpdateTagsValuesToggled = value;
      // The handler runs before the notification, so the update loop has already been started or
      // stopped when bindings see the new value.
      OnIsAutoUpdateTagsValuesToggledChanged();   
      OnPropertyChanged(nameof(IsAutoUpdateTagsValuesToggled));
      }
    }

  public bool IsStatusesChecked
    {
    get => _isStatusesChecked;
    set
      {
      if (_isStatusesChecked == value) return;
      _isStatusesChecked = value;
      OnIsStatusesCheckedChanged();
      OnPropertyChanged(nameof(IsStatusesChecked));
      }
    }

  public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

  public bool IsAnalogsChecked
    {
    get => _isAnalogsChecked;
    set
      {
      if (_isAnalogsChecked == value) return;
      _isAnalogsChecked = value;
      OnIsAnalogsCheckedChanged();
      OnPropertyChanged(nameof(IsAnalogsChecked));
      }
    }

  public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

  public bool IsAccumsChecked
    {
    get => _isAccumsChecked;
    set
      {
      if (_isAccumsChecked == value) return;
      _isAccumsChecked = value;
      OnIsAccumsCheckedChanged();
      OnPropertyChanged(nameof(IsAccumsChecked));
      }
    }

  public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

  public TmAddr HighlightedTmAddr 
    { 
    get => _highlightedTmAddr;
    private set 
      { 
      if (_highlightedTmAddr == value) return;
      _highlightedTmAddr = value;
      OnPropertyChanged(nameof(HighlightedTmAddr));
      }
    }

  private ICommand RefreshCommand { get; }

  private ICommand UpdateTagsValuesCommand { get; }

  protected override void OnBaseCreated()
    {
    base.OnBaseCreated();
    OverrideViewType(typeof(TmTreeBrowserView));
    }

  protected override void OnViewAttached(object view, object context)
    {
    if (_view != null && view != _view) Throws.Error();
    _view = view as ITmTreeBrowserView;
    Requires.Reference.NotNull(_view, "View");
    }

  public override object GetView(object context = null) => _view ?? base.GetView(context);

  public void OnIsStatusesCheckedChanged()
    {
    // Unchecking does nothing, so all three flags can end up false while the old list stays shown.
    // For example, checking Analogs while Statuses is on sets Statuses to false (its handler
    // returns early), leaves Accums unchanged because it is already false, and then loads analogs.
    if (!IsStatusesChecked) return;
    IsAnalogsChecked = false;
    IsAccumsChecked = false;
    LoadTags();
    }

  public void OnIsAnalogsCheckedChanged()
    {
    if (!IsAnalogsChecked) return;
    IsStatusesChecked = false;
    IsAccumsChecked = false;
    LoadTags();
    }

  public void OnIsAccumsCheckedChanged()
    {
    if (!IsAccumsChecked) return;
    IsStatusesChecked = false;
    IsAnalogsChecked = false;
    LoadTags();
    }

  /// <summary>
  /// Holds the loop most recently started by the toggle or by OnPollingActivated; StopAsync is
  /// called on this instance.
  /// </summary>
  private UpdateService _updateService;

  public void OnIsAutoUpdateTagsValuesToggledChanged()
    {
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

  /// <summary>
  /// Milliseconds between update passes, passed to Task.Delay.
  /// </summary>
  private const int UpdateInterval = 2000;

  private class UpdateService : BackgroundService
    {
    private readonly TmTreeBrowserViewModel _owner;

    public UpdateService(TmTreeBrowserViewModel owner)
      {
      _owner = owner;
      }

    /// <summary>
    /// UpdateTagsValues is async void, so each pass only starts the API update and then waits 2000
    /// ms without waiting for it to finish. When StopAsync cancels the token, Task.Delay throws and
    /// the loop ends.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
      {
      while (!stoppingToken.IsCancellationRequested)
        {
        _owner.UpdateTagsValues();
        await Task.Delay(UpdateInterval, stoppingToken);
        }
      }
    }

  /// <summary>
  /// Channels load only on the first activation. The aggregator subscription and the update loop
  /// are set up again on each activation and torn down in OnPollingDeactivated.
  /// </summary>
  protected override void OnPollingActivated(bool isFirst)
    {
    if (isFirst) LoadChannels();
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
  /// Clears the list first and then awaits the API; a null result counts as empty. Because the
  /// method is async void, RefreshCommand does not wait for it.
  /// </summary>
  public async void LoadChannels()
    {
    Channels.Clear();
    Channels.AddRange(await _api.GetTmTreeChannels() ?? Array.Empty<TmChannel>());
    }

  /// <summary>
  /// The list is cleared even when no channel is selected, so removing the selection leaves the RTU
  /// list empty.
  /// </summary>
  public async void LoadRtus()
    {
    Rtus.Clear();
    if (SelectedChannel == null) return;
    Rtus.AddRange(await _api.GetTmTreeRtus(SelectedChannel.ChannelId) ?? Array.Empty<TmRtu>());
    }

  /// <summary>
  /// Clears all three lists, then fills only the one for the checked kind, using the RTU's channel
  /// and RTU ids. If several flags were true, statuses take precedence.
  /// </summary>
  public async void LoadTags()
    {
    Statuses.Clear();
    Analogs.Clear();
    Accums.Clear();
    if (SelectedRtu == null) return;
    if (IsStatusesChecked) Statuses.AddRange(await _api.GetTmTreeStatuses(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmStatus>());
    else if (IsAnalogsChecked) Analogs.AddRange(await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmAnalog>());
    else if (IsAccumsChecked) Accums.AddRange(await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId) ?? Array.Empty<TmAccum>());
    }

  /// <summary>
  /// Sends a ToList copy of the current list for the checked kind; if no kind is checked, nothing
  /// is sent.
  /// </summary>
  public async void UpdateTagsValues()
    {
    if (IsStatusesChecked) await _api.UpdateStatuses(Statuses.ToList());
    else if (IsAnalogsChecked) await _api.UpdateAnalogs(Analogs.ToList());
    else if (IsAccumsChecked) await _api.UpdateAccums(Accums.ToList());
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
    // Puts a format-specific data object for the address on the system clipboard and also stores
    // the whole tag in the application clipboard service.
    Clipboard.SetDataObject(AppBaseNs.DataPresentation.AppDataFormats.CreateDataObject(tmTag.TmAddr));
    _appClipboard.TmTag = tmTag;
    ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

  public async void UseForQuickBinding(TmTag tmTag)
    {
    // The toast is shown only after publishing to background subscribers has completed.
    await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr
      {
      TmAddr = tmTag.TmAddr,
      Name = tmTag.Name
      });
    ShowToast("Адрес будет использован для привязки на схеме");
    }

  public async void AddToQuickList(TmTag tmTag)
    {
    await _shell.AddToQuickTmTagList(tmTag.TmAddr);
    }

  /// <summary>
  /// Only records the address for the view to highlight. Delivery follows the background-thread
  /// subscription made in OnPollingActivated.
  /// </summary>
  public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
    HighlightedTmAddr = ea.TmAddr;
    return Task.CompletedTask;
    }

  protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
    return new TmTreeBrowserTools(this);
    }

  /// <summary>
  /// F5 refreshes values only; reloading the channel list is done from the tool menu.
  /// </summary>
  protected override IList<HotKeyPresentation> CreateHotKeys() =>
    new[] { HotKeyPresentation.Create(Key.F5, UpdateTagsValuesCommand, "Обновить текущие значения") };

  #region ToolMenu

  /// <summary>
  /// The single entry reloads the channel list through RefreshCommand.
  /// </summary>
  public override IList<ItemBase> CollectToolMenu()
    {
    var list = new List<ItemBase>();
    list.Add(new CommandItem
      {
      DisplayName = "Обновить номенклатуру базы телеметрии",
      Command = RefreshCommand,
      BelbenoGlyph = 'G'
      });
    return list;
    }

  #endregion
  }

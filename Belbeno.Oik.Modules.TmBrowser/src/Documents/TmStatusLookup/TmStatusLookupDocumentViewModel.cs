/*
 * A signal-status search document. The user sets filter options: S2 status, change and update time
 * windows, flags and classes. ApplyFilterFromUi builds a TmStatusFilter from these options, and
 * Update queries the data API with it and fills TmStatuses. The current Filter is saved with the
 * document and, on customization, written back into the UI through UpdateUiFromFilter. While
 * polling is active, the document reruns the search and listens for address messages, which set
 * HighlightedTmAddr. The per-tag actions copy a tag to the clipboard, publish it for binding, or
 * open archive, chart and report tabs through the shell.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.HotKeys;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmStatusLookup;

// ----------------------------------

[RegularDocument(
    FactoryId = FactoryIds.TmStatusLookup,
    FactoryName = "Контроль сигналов",
    IconKey = "|TabTmStatusLookup",
    DocumentType = typeof(ITmStatusLookupDocument))]
[Export(typeof(ITmStatusLookupDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmStatusLookupDocumentViewModel : Document, ITmStatusLookupDocument, 
  IHandle<EventAggregatorTmAddr>
{
  // ---------------

  private readonly IShell _shell;
  private readonly IOikDataApi _api;
  private readonly IEventAggregator _eventAggregator;
  private ITmStatusLookupDocumentView? _view;
  private TmTagLookupTimeOption? _selectedFilterChangeTimeOption;
  private int _filterChangeTimeMinutes;
  private TmTagLookupTimeOption? _selectedFilterUpdateTimeOption;
  private int _filterUpdateTimeMinutes;
  private string? _filterName;
  private TmStatusLookupS2Status? _selectedFilterS2Status;
  private TmStatusFilter? _filter;
  private TmAddr? _highlighedTmAddr;
  private bool _isBusy;
  /// <summary>
  /// Each Update call increments this counter; a lookup that finishes after a newer call has
  /// started drops its results.
  /// </summary>
  private int _updateVersion;

  // ---------------

  [ImportingConstructor]
  public TmStatusLookupDocumentViewModel(
    IInfrastructure infr,
    IOikDataApi api,
    IShell shell,
    IEventAggregator eventAggregator)
  {
    _api = api;
    _shell = shell;
    _eventAggregator = eventAggregator;

    DisplayName = "Контроль сигналов";

    TmStatuses = new BindableCollection<TmStatus>();

    FilterFlags = new BindableCollection<TmTagLookupFlag>(TmTagLookupFlag.CreateCollectionForTmStatus());

    FilterClasses = new BindableCollection<TmTagLookupClass>(TmTagLookupClass.CreateCollectionForTmStatus(infr));
    FilterS2Statuses = new BindableCollection<TmStatusLookupS2Status>(TmStatusLookupS2Status.CreateCollection());

    FilterChangeTimeOptions = new BindableCollection<TmTagLookupTimeOption>(TmTagLookupTimeOption.CreateCollection());
    FilterUpdateTimeOptions = new BindableCollection<TmTagLookupTimeOption>(TmTagLookupTimeOption.CreateCollection());

    // This must come after the collections above are created, because the reset reads the first
    // entry of each option list and clears TmStatuses.
    ResetFilterToDefault();

    // Read once at construction, since the property has only a getter; a later settings change
    // does not reach an open document.
    IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;

    // F5 is bound to this command in CreateHotKeys; it runs a search only when a filter is set.
    UpdateCommand = new RelayCommand(_ => Update());
  }

  // ---------------

  protected override object CreateSerializationDocumentContext()
  {
    // With no filter, nothing is saved, so a restored document starts with the defaults set in the
    // constructor.
    if (Filter == null)
      return null;

    var context = new TmStatusLookupContext
    {
      Filter = Filter
    };
    return context;
  }

  protected override void CustomizeImpl(bool inLoading,
      DocumentCustomizationPoint point, VarKey docId, object documentContext)
  {
    // Contexts of any other type are ignored, and the current UI is left as it is.
    if (documentContext is not TmStatusLookupContext c)
      return;

    // Filter is set before the UI sync because UpdateUiFromFilter reads it and does nothing when
    // it is null.
    Filter = c.Filter;
    UpdateUiFromFilter();
  }

  // ---------------

  protected override IList<HotKeyPresentation> CreateHotKeys() =>
  [
      HotKeyPresentation.Create(System.Windows.Input.Key.F5,
      UpdateCommand,
      "Обновить список сигналов"),
  ];

  protected override void OnViewLoaded(object view)
  {
    base.OnViewLoaded(view);

    // Kept so Update can refit the grid columns after results arrive; it stays null if the view
    // does not implement the interface.
    _view = view as ITmStatusLookupDocumentView;
  }

  // ---------------

  public void ResetFilterToDefault()
  {
    // должны остаться те же объекты TmTagLookupTimeOption

    Filter = null;

    FilterName = null;
    // Both time windows reset to 60 minutes, with the first option of each list selected.
    FilterChangeTimeMinutes = 60;
    SelectedFilterChangeTimeOption = FilterChangeTimeOptions.FirstOrDefault();
    FilterUpdateTimeMinutes = 60;
    SelectedFilterUpdateTimeOption = FilterUpdateTimeOptions.FirstOrDefault();
    FilterFlags.ForEach(f => f.IsChecked = false);
    FilterClasses.ForEach(f => f.IsChecked = false);
    SelectedFilterS2Status = FilterS2Statuses.FirstOrDefault();

    // The results are cleared too, since Filter is now null and IsFilterOn is false.
    TmStatuses.Clear();
  }

  public void ApplyFilterFromUi()
  {
    // Only checked flags and classes are included; the selected S2 status and time options are
    // passed as nullable values.
    var filter = TmStatusFilter.Create()
      .AddS2Status(SelectedFilterS2Status?.S2Status)
      .AddChangeTime(SelectedFilterChangeTimeOption?.Option, FilterChangeTimeMinutes)
      .AddUpdateTime(SelectedFilterUpdateTimeOption?.Option, FilterUpdateTimeMinutes)
      .AddFlags(FilterFlags.Where(f => f.IsChecked).Select(f => f.Flag))
      .AddClassIdList(FilterClasses.Where(f => f.IsChecked).Select(f => f.Id))
      as TmStatusFilter;

    // An empty filter only switches filtering off: Filter becomes null, and the current result
    // list is not cleared.
    if (TmTagFilter.IsNullOrEmpty(filter))
    {
      Filter = null;
      return;
    }

    Filter = filter;
    // A non-empty filter runs the search straight away.
    Update();
  }

  private void UpdateUiFromFilter()
  {
    if (Filter == null)
      return;

    SelectedFilterS2Status =
        FilterS2Statuses.FirstOrDefault(f => f.S2Status == Filter.GetS2Status());
    // This only sets checks to true and never clears any, so items checked before the call stay
    // checked.
    FilterClasses
        .Where(f => Filter.ClassIdList.Contains(f.Id))
        .ForEach(f => f.IsChecked = true);
    FilterFlags
        .Where(f => Filter.Flags.HasFlag(f.Flag))
        .ForEach(f => f.IsChecked = true);

    // A null time option in the filter leaves the current selection and minutes unchanged.
    if (Filter.ChangeTimeOption != null)
    {
      SelectedFilterChangeTimeOption =
          FilterChangeTimeOptions.FirstOrDefault(f => f.Option == Filter.ChangeTimeOption);
      FilterChangeTimeMinutes = Filter.ChangeTimeMinutes;
    }

    if (Filter.UpdateTimeOption != null)
    {
      SelectedFilterUpdateTimeOption =
          FilterUpdateTimeOptions.FirstOrDefault(f => f.Option == Filter.UpdateTimeOption);
      FilterUpdateTimeMinutes = Filter.UpdateTimeMinutes;
    }
  }

  // ---------------

  protected override void OnPollingActivated(bool isFirst)
  {
    // The search runs first, then the subscription starts; address messages reach HandleAsync only
    // between activation and deactivation.
    Update();
    _eventAggregator.SubscribeOnBackgroundThread(this);
  }

  protected override void OnPollingDeactivated(bool isLast)
  {
    _eventAggregator.Unsubscribe(this);
  }

  public async void Update()
  {
    if (!IsFilterOn)
      return;
    var version = ++_updateVersion;
    IsBusy = true;
    // Old results are removed before the await, so the grid is empty while the lookup runs; a null
    // reply counts as no matches.
    TmStatuses.Clear();
    var statuses = await _api.LookupStatuses(Filter) ?? Array.Empty<TmStatus>();
    // Example: calls A (version 1) and B (version 2) overlap. When A's reply arrives,
    // _updateVersion is 2, so A returns, and only B fills the list and clears IsBusy.
    if (version != _updateVersion)
      return;
    TmStatuses.AddRange(statuses);
    // Column widths are recalculated on the UI thread after the rows are added, so they match the
    // new content.
    Execute.OnUIThread(() =>
    {
      _view.InvalidateGridViewColumnsWidth();
    });
    IsBusy = false;
  }

  public async void OpenReportAll()
  {
    // An empty result opens no report; ToList hands the shell a separate list, so later clears of
    // TmStatuses do not change it.
    if (TmStatuses.Count == 0)
      return;
    await _shell.OpenReportInNewTab(TmStatuses.ToList());
  }

  // ---------------

  public void CopyNameToClipboard(TmTag tmTag)
  {
    Clipboard.SetText(tmTag.Name);
    ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
  }

  public void CopyTmAddrToClipboard(TmTag tmTag)
  {
    // The address goes to the clipboard as an application data object rather than as plain text.
    Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
    ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
  }

  public async void AddToQuickList(TmTag tmTag)
  {
    await _shell.AddToQuickTmTagList(tmTag.TmAddr);
  }

  public async void UseForQuickBinding(TmTag tmTag)
  {
    var eaTm = new EventAggregatorTmAddr
    {
      TmAddr = tmTag.TmAddr,
      Name = tmTag.Name
    };
    // The message reaches every subscriber on a background thread; while polling, this document is
    // one of them, so its own HandleAsync also highlights the address.
    await _eventAggregator.PublishOnBackgroundThreadAsync(eaTm);
    ShowToast("Адрес будет использован для привязки на схеме");
  }

  public void OpenEventsArchive(TmTag tmTag)
  {
    _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
  }

  public void OpenChart(TmTag tmTag)
  {
    _shell.OpenChartInNewTab(tmTag.TmAddr);
  }

  public async void OpenReport(TmTag tmTag)
  {
    await _shell.OpenReportInNewTab(tmTag.TmAddr);
  }

  // ---------------

  public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
  {
    // Only records the address; the setter raises a notification only when the value differs.
    HighlightedTmAddr = ea.TmAddr;
    return Task.CompletedTask;
  }

  // ---------------

  protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new TmStatusLookupTools(this);

  // ---------------

  public override PollingStartApproach PollingStartApproach => PollingStartApproach.DelayInForeground;

  public override bool UseCustomization => true;

  public override Type SerializableContextType => typeof(TmStatusLookupContext);

  // ---------------

  /// Параметры поиска по времени изменения.
  public IObservableCollection<TmTagLookupTimeOption> FilterChangeTimeOptions { get; }

  public TmTagLookupTimeOption? SelectedFilterChangeTimeOption
  {
    get => _selectedFilterChangeTimeOption;
    set
    {
      if (Equals(_selectedFilterChangeTimeOption, value))
        return;
      _selectedFilterChangeTimeOption = value;
      // IsFilterChangeTimeSet derives from this selection, so its notification is raised together
      // with it.
      OnPropertyChanged(nameof(IsFilterChangeTimeSet));
      OnPropertyChanged();
    }
  }

  public int FilterChangeTimeMinutes
  {
    get => _filterChangeTimeMinutes;
    set
    {
      if (_filterChangeTimeMinutes == value)
        return;
      _filterChangeTimeMinutes = value;
      OnPropertyChanged();
    }
  }

  // ---------------

  /// Параметры поиска по времени обновления.
  public IObservableCollection<TmTagLookupTimeOption> FilterUpdateTimeOptions { get; }

  public TmTagLookupTimeOption? SelectedFilterUpdateTimeOption
  {
    get => _selectedFilterUpdateTimeOption;
    set
    {
      if (Equals(_selectedFilterUpdateTimeOption, value))
        return;
      _selectedFilterUpdateTimeOption = value;
      // IsFilterUpdateTimeSet derives from this selection and is notified together with it.
      OnPropertyChanged(nameof(IsFilterUpdateTimeSet));
      OnPropertyChanged();
    }
  }

  public int FilterUpdateTimeMinutes
  {
    get => _filterUpdateTimeMinutes;
    set
    {
      if (_filterUpdateTimeMinutes == value)
        return;
      _filterUpdateTimeMinutes = value;
      OnPropertyChanged();
    }
  }

  /// Флаги признаков для поиска сигналов
  public IObservableCollection<TmTagLookupFlag> FilterFlags { get; }

  /// Параметры поиска по классам сигналов.
  public IObservableCollection<TmTagLookupClass> FilterClasses { get; }

  public string? FilterName
  {
    get => _filterName;
    set
    {
      if (string.Equals(_filterName, value, StringComparison.Ordinal))
        return;
      _filterName = value;
      OnPropertyChanged();
    }
  }

  public IObservableCollection<TmStatusLookupS2Status> FilterS2Statuses { get; }

  public TmStatusLookupS2Status? SelectedFilterS2Status
  {
    get => _selectedFilterS2Status;
    set
    {
      if (Equals(_selectedFilterS2Status, value))
        return;
      _selectedFilterS2Status = value;
      OnPropertyChanged();
    }
  }

  // ---------------

  /// Результат.
  public IObservableCollection<TmStatus> TmStatuses { get; }

  // ---------------

  private ICommand UpdateCommand { get; }

  // ---------------

  public TmStatusFilter? Filter
  {
    get => _filter;
    set
    {
      if (Equals(_filter, value))
        return;
      _filter = value;
      // IsFilterOn derives from Filter, so bindings to it are refreshed whenever Filter changes.
      OnPropertyChanged(nameof(IsFilterOn));
      OnPropertyChanged();
    }
  }

  public bool IsFilterOn => Filter != null;

  public bool IsTmAddrVisible { get; }

  public TmAddr? HighlightedTmAddr
  {
    get => _highlighedTmAddr;
    private set
    {
      if (_highlighedTmAddr == value)
        return;
      _highlighedTmAddr = value;
      OnPropertyChanged();
    }
  }

  public bool IsBusy
  {
    get => _isBusy;
    set
    {
      if (_isBusy == value)
        return;
      _isBusy = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// False both when nothing is selected and when the selected entry has a null Option.
  /// </summary>
  public bool IsFilterChangeTimeSet => SelectedFilterChangeTimeOption?.Option != null;
  public bool IsFilterUpdateTimeSet => SelectedFilterUpdateTimeOption?.Option != null;
}

/*
 * Backs a document that shows user-defined tag lists. On first activation it loads all lists,
 * picks the one restored from saved state or else the first, and fills three tables (statuses,
 * analogs, accumulators) for that list. Changing the selected list starts a versioned reload, and
 * only the newest load publishes its rows. An optional background loop refreshes values every
 * UpdateInterval milliseconds. Activation subscribes to address events that set the highlighted
 * row, and deactivation unsubscribes and stops the loop; the toggle and the selected list id
 * round-trip through TmTagListsContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Data;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagLists
{
    /// <summary>
    /// Exported as non-shared, so each opened document gets its own instance with its own lists and
    /// refresh loop.
    /// </summary>
    [RegularDocument(
        FactoryId = 507,
        DocumentType = typeof(ITmTagLists),
        FactoryName = "Пользовательские списки",
        IconKey = "|TabTmTagLists"
    )]
    [Export(typeof(ITmTagLists))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmTagListsViewModel : Document, ITmTagLists, IHandle<EventAggregatorTmAddr>
    {
        private readonly IOikDataApi _api;
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IEventAggregator _eventAggregator;

        #region Observable Properties

        private TmTagList? _selectedList;
        private bool _isBusy;
        private string? _errorMessage;
        private bool _isAutoUpdateTagsValuesToggled;
        private UpdateService? _updateService;
        /// <summary>
        /// Pause between refresh passes of UpdateService, in milliseconds: a pass starts roughly
        /// every two seconds.
        /// </summary>
        private const int UpdateInterval = 2000;
        /// <summary>
        /// List id restored by CustomizeImpl, held so SelectTheNeededList can pick that list once
        /// LoadLists has filled Lists.
        /// </summary>
        private Guid? _serializedId;
        private TmAddr? _highlightedTmAddr;
        /// <summary>
        /// Incremented by each LoadListTags call; a load whose captured number no longer matches
        /// was overtaken by a newer selection and discards its results.
        /// </summary>
        private int _loadListTagsVersion;

        public IObservableCollection<TmTagList> Lists { get; } = new BindableCollection<TmTagList>();
        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();
        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();
        public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenDocumentIsActive;

        public override bool UseCustomization => true;
        public override Type SerializableContextType => typeof(TmTagListsContext);

        public TmTagList? SelectedList
        {
            get => _selectedList;
            set
            {
                // The equality check stops a reload and a repeated notification when the same list
                // is set again.
                if (Equals(_selectedList, value)) return;
                _selectedList = value;
                // OnSelectedListChanged is async void, so this call does not wait for the tags to
                // load before PropertyChanged is raised.
                OnSelectedListChanged();
                OnPropertyChanged(nameof(SelectedList));
            }
        }

        /// <summary>
        /// Read once from user settings in the constructor; later changes to that setting are not
        /// seen by this instance.
        /// </summary>
        public bool IsTmAddrVisible { get; }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string? ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Computed from the three collections and not stored, so LoadListTags raises its change
        /// notification by hand after filling them.
        /// </summary>
        public bool HasAnyTags => Statuses.Count > 0 || Analogs.Count > 0 || Accums.Count > 0;

        /// <summary>
        /// Bound to F5 in CreateHotKeys.
        /// </summary>
        private ICommand UpdateCommand { get; }
        private ICommand OpenEditorCommand { get; }

        public bool IsAutoUpdateTagsValuesToggled
        {
            get => _isAutoUpdateTagsValuesToggled;
            set
            {
                if (_isAutoUpdateTagsValuesToggled == value) return;
                _isAutoUpdateTagsValuesToggled = value;
                // Starts or stops the refresh loop before notifying; CustomizeImpl also sets this,
                // so a restored true value starts the loop at once.
                OnIsAutoUpdateTagsValuesToggledChanged();
                OnPropertyChanged(nameof(IsAutoUpdateTagsValuesToggled));
            }
        }

        public TmAddr? HighlightedTmAddr
        {
            get => _highlightedTmAddr;
            private set
            {
                if (_highlightedTmAddr == value) return;
                _highlightedTmAddr = value;
                OnPropertyChanged(nameof(HighlightedTmAddr));
            }
        }

        #endregion

        #region Ctor

        [ImportingConstructor]
        public TmTagListsViewModel(
            IOikDataApi api,
            IShell shell,
            IInfrastructure infr,
            IEventAggregator eventAggregator
        )
        {
            _api = api;
            _shell = shell;
            _infr = infr;
            _eventAggregator = eventAggregator;

            DisplayName = "Пользовательские списки";
            IsTmAddrVisible = _infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;

            UpdateCommand = new RelayCommand(_ => UpdateTagsValues());
            OpenEditorCommand = new RelayCommand(_ => OpenEditor());
        }

        #endregion

        protected override object CreateSerializationDocumentContext()
        {
            // Without a selected list nothing is saved, so the auto-update toggle is not kept
            // either.
            if (SelectedList is null) return null!;

            return new TmTagListsContext()
            {
                Id = SelectedList.Id,
                IsAutoUpdateTagsValuesToggled = IsAutoUpdateTagsValuesToggled
            };
        }

        protected override void CustomizeImpl(
            bool inLoading,
            DocumentCustomizationPoint point,
            VarKey docId,
            object documentContext
        )
        {
            // Other context types are ignored, leaving the defaults: no restored list and
            // auto-update off.
            if (documentContext is TmTagListsContext context)
            {
                _serializedId = context.Id;
                IsAutoUpdateTagsValuesToggled = context.IsAutoUpdateTagsValuesToggled;
            }
        }

        protected override IList<HotKeyPresentation> CreateHotKeys()
        {
            return new HotKeyPresentation[]
            {
                HotKeyPresentation.Create(Key.F5, UpdateCommand, "Обновить текущие значения"),
            };
        }

        public void OnIsAutoUpdateTagsValuesToggledChanged()
        {
            // Each switch to on creates a new UpdateService; switching off stops the most recent
            // one.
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

        protected override void OnPollingActivated(bool isFirst)
        {
            // Lists load only on the first activation; later activations keep the lists and
            // selection already shown.
            if (isFirst)
            {
                LoadLists();
            }

            // The subscription lasts only while the document is active, so addresses published
            // while it is inactive are not highlighted.
            _eventAggregator.SubscribeOnBackgroundThread(this);

            if (IsAutoUpdateTagsValuesToggled)
            {
                // Any earlier loop is stopped so that one loop runs per activation; the toggle
                // survives deactivation, so auto-update resumes on return.
                _updateService?.StopAsync();
                _updateService = new UpdateService(this);
                _updateService.StartAsync();
            }
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _eventAggregator.Unsubscribe(this);
            _updateService?.StopAsync();
        }

        private async void LoadLists()
        {
            IsBusy = true;
            try
            {
                var listsDto = await _infr.DbService.GetOwnAndForeignTmTagLists();

                Lists.Clear();
                Lists.AddRange(_infr.Mapper.Map<List<TmTagList>>(listsDto));

                // An empty string, not null, clears the message when lists exist.
                ErrorMessage = Lists.Count == 0 ? "Пользовательские списки отсутствуют" : "";
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                // On failure no list is selected; the finally block still clears IsBusy before the
                // method returns.
                return;
            }
            finally
            {
                IsBusy = false;
            }
            // Runs after the finally block, so IsBusy is already false here and LoadListTags sets
            // it again for the tag load.
            SelectTheNeededList();
        }

        private void SelectTheNeededList()
        {
            // Example: the saved id matches the second list, so that list is selected; if the list
            // was deleted, FirstOrDefault yields null and the next line falls back to the first
            // list.
            if (_serializedId is not null)
            {
                SelectedList = Lists.FirstOrDefault(
                    l => l.Id == _serializedId
                );
            }

            // With no lists at all, SelectedList stays null and no tags load.
            SelectedList ??= Lists.FirstOrDefault();
        }

        private async void OnSelectedListChanged()
        {
            // A null selection leaves the title and the tables of the previous list in place.
            if (SelectedList is null) return;

            DisplayName = SelectedList.Name;

            await LoadListTags(SelectedList.Id);
        }

        /// <summary>
        /// Асинхронная загрузка списка тегов.
        /// </summary>
        private async Task LoadListTags(Guid listId)
        {
            // Example: selecting list A takes version 1, then list B takes 2; when A's fetch ends,
            // 1 differs from 2, so A's tags are dropped and only B's fill the tables.
            var version = ++_loadListTagsVersion;
            IsBusy = true;
            // Cleared at once so the rows of the previous list disappear while the new ones load.
            Statuses.Clear();
            Analogs.Clear();
            Accums.Clear();

            // The tuple holds bare addresses per kind; tag objects are built from them and then
            // filled in place.
            var (statusesAddrs, analogsAddrs, accumsAddrs) = await _infr.DbService.GetTmTagListTags(listId);

            var statuses = statusesAddrs
               .Select((addr => new TmStatus(addr)))
               .ToList();

            var analogs = analogsAddrs
               .Select((addr => new TmAnalog(addr)))
               .ToList();

            // In the Task.WhenAll below, the same tag instances feed the property and class-data
            // updates and the value updates, all running concurrently; ToDictionary needs distinct
            // ToTma() keys per kind and throws on a repeated address.
            var accums = accumsAddrs
               .Select((addr => new TmAccum(addr)))
               .ToList();

            //Параллельная загрузка информации по тегам. 
            await Task.WhenAll(
                _api.UpdateStatusesPropertiesAndClassData(statuses.ToDictionary((t => t.TmAddr.ToTma()))),
                _api.UpdateAnalogsPropertiesAndClassData(analogs.ToDictionary((t => t.TmAddr.ToTma()))),
                _api.UpdateAccumsPropertiesAndClassData(accums.ToDictionary((t => t.TmAddr.ToTma()))),
                _api.UpdateStatuses(statuses),
                _api.UpdateAnalogs(analogs),
                _api.UpdateAccums(accums)
            );

            // A newer load has started, so the tables and IsBusy are left to it.
            if (version != _loadListTagsVersion) return;

            // Added only after every update finishes, so rows appear already populated.
            Statuses.AddRange(statuses);
            Analogs.AddRange(analogs);
            Accums.AddRange(accums);

            NotifyOfPropertyChange(() => HasAnyTags);
            ErrorMessage = !HasAnyTags ? "Пользовательский список пустой" : "";
            IsBusy = false;
        }

        /// <summary>
        /// Обновляет значения в таблицах.
        /// </summary>
        public async void UpdateTagsValues()
        {
            // Each collection is copied with ToList, so the API works on a snapshot that a
            // concurrent clear by LoadListTags does not change; the three kinds update one after
            // another.
            await _api.UpdateStatuses(Statuses.ToList());
            await _api.UpdateAnalogs(Analogs.ToList());
            await _api.UpdateAccums(Accums.ToList());
        }

        public void OpenEditor()
        {
            _shell.ShowDocument(VarKeys.TmTagListsEditor);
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

        public async void UseForQuickBinding(TmTag tmTag)
        {
            // Every subscriber receives this event, including this document while it is active, so
            // HandleAsync also highlights the same address here.
            await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr()
            {
                TmAddr = tmTag.TmAddr,
                Name = tmTag.Name
            });
            ShowToast("Адрес будет использован для привязки на схеме");
        }

        /// <summary>
        /// Accumulators are left out of the events archive and the chart, while the report takes
        /// all three kinds.
        /// </summary>
        public void OpenEventsArchiveForAllTags()
        {
            _shell.OpenEventsArchiveInNewTab(GetAllTagsWithoutAccumsAddresses());
        }

        public void OpenChartForAllTags()
        {
            _shell.OpenChartInNewTab(GetAllTagsWithoutAccumsAddresses());
        }

        public void OpenReportForAllTags()
        {
            _shell.OpenReportInNewTab(GetAllTagsAddresses());
        }

        /// <summary>
        /// Addresses come in table order: statuses, then analogs, then accumulators.
        /// </summary>
        private List<TmAddr> GetAllTagsAddresses()
        {
            var statusesAddrs = Statuses.Select(tag => tag.TmAddr);
            var analogsAddrs = Analogs.Select(tag => tag.TmAddr);
            var accumsAddrs = Accums.Select(tag => tag.TmAddr);

            return statusesAddrs.Concat(analogsAddrs).Concat(accumsAddrs).ToList();
        }

        private List<TmAddr> GetAllTagsWithoutAccumsAddresses()
        {
            var statusesAddrs = Statuses.Select(tag => tag.TmAddr);
            var analogsAddrs = Analogs.Select(tag => tag.TmAddr);

            return statusesAddrs.Concat(analogsAddrs).ToList();
        }

        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
        {
            // Any received address replaces the highlight, even one that is not in the current
            // list.
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Holds a single entry that opens the list editor through OpenEditorCommand.
        /// </summary>
        public override IList<ItemBase> CollectToolMenu()
        {
            var items = new List<ItemBase>();

            items.Add(new CommandItem()
                    {
                        DisplayName = "Редактировать пользовательские списки",
                        Command = OpenEditorCommand,
                        BelbenoGlyph = 'K',
                    }
                    );
            return items;
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new TmTagListsTools(this);
        }

        /// <summary>
        /// Refresh loop tied to one document instance; it calls the owner's UpdateTagsValues every
        /// UpdateInterval.
        /// </summary>
        private class UpdateService : BackgroundService
        {
            private readonly TmTagListsViewModel _owner;

            public UpdateService(TmTagListsViewModel owner)
            {
                _owner = owner;
            }

            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    // UpdateTagsValues is async void and not awaited, so the delay starts at once
                    // and a pass slower than UpdateInterval overlaps the next.
                    _owner.UpdateTagsValues();

                    // Cancelling stoppingToken ends the wait with an exception, so the loop exits
                    // without another pass.
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }
    }
}

/*
 * Backs the measurement lookup document. The user sets change-time, update-time, flag and class
 * criteria, ApplyFilterFromUi turns them into a TmAnalogFilter, and Update sends that filter to
 * the data API and fills TmAnalogs. The filter is saved with the document and restored through
 * CustomizeImpl, which pushes it back into the checkboxes and options. Each polling activation
 * reruns the lookup and subscribes to address messages, which set HighlightedTmAddr, and
 * deactivation unsubscribes. The per-row actions pass a row's address or name to the shell, the
 * clipboard, the analog service or the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.HotKeys;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Model;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmAnalogLookup
{
    /// <summary>
    /// Exported as NonShared, so each opened document gets its own instance with its own filter and
    /// results.
    /// </summary>
    [Export(typeof(ITmAnalogLookupDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(
        FactoryId = FactoryIds.TmAnalogLookup,
        DocumentType = typeof(ITmAnalogLookupDocument),
        FactoryName = "Контроль измерений",
        IconKey = "|TabTmAnalogLookup")]
    public sealed class TmAnalogLookupDocumentViewModel : Document, ITmAnalogLookupDocument, IHandle<EventAggregatorTmAddr>
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITmAnalogService _tmAnalogService;
        private ITmAnalogLookupDocumentView _view;
        private TmTagLookupTimeOption _selectedFilterChangeTimeOption;
        private Int32 _filterChangeTimeMinutes;
        private TmTagLookupTimeOption _selectedFilterUpdateTimeOption;
        private Int32 _filterUpdateTimeMinutes;
        private String _filterName;
        private TmAnalogFilter _filter;
        private TmAddr _highlightedTmAddr;
        private Boolean _isBusy;
        /// <summary>
        /// Each Update call increments this counter. A call whose number is no longer the latest
        /// drops its results.
        /// </summary>
        private Int32 _updateVersion;
        
        [ImportingConstructor]
        public TmAnalogLookupDocumentViewModel
        (
            IInfrastructure infr,
            IOikDataApi api,
            IShell shell,
            IEventAggregator eventAggregator,
            ITmAnalogService tmAnalogService
        )
        {
            _api = api;
            _shell = shell;
            _eventAggregator = eventAggregator;
            _tmAnalogService = tmAnalogService;
            _tmAnalogService.SetOwner(this);
            DisplayName = "Контроль измерений";
            TmAnalogs = new BindableCollection<TmAnalog>();
            FilterFlags = new BindableCollection<TmTagLookupFlag>(TmTagLookupFlag.CreateCollectionForTmAnalog());
            FilterClasses = new BindableCollection<TmTagLookupClass>(TmTagLookupClass.CreateCollectionForTmAnalog(infr));
            FilterChangeTimeOptions = new BindableCollection<TmTagLookupTimeOption>(TmTagLookupTimeOption.CreateCollection());
            FilterUpdateTimeOptions = new BindableCollection<TmTagLookupTimeOption>(TmTagLookupTimeOption.CreateCollection());
            // This call must come after the option collections are filled, because it selects
            // their first entries. With empty collections both selected options would be null and
            // the time criteria would be off.
            ResetFilterToDefault();
            // The setting is read once here, so later changes to it do not reach an already open
            // document.
            IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
            // F5 is bound to this command in CreateHotKeys. It runs the same Update as polling,
            // which does nothing until a filter is set.
            UpdateCommand = new RelayCommand(_ => Update());
        }

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnSubsequentActivations;
        public override Boolean UseCustomization => true;
        public override Type SerializableContextType => typeof(TmAnalogLookupContext);

        public IObservableCollection<TmTagLookupTimeOption> FilterChangeTimeOptions { get; }

        public TmTagLookupTimeOption SelectedFilterChangeTimeOption
        {
            get => _selectedFilterChangeTimeOption;
            set
            {
                if (Equals(_selectedFilterChangeTimeOption, value))
                    return;

                _selectedFilterChangeTimeOption = value;
                // IsFilterChangeTimeSet is derived from the selected option, so it is raised
                // together with the option.
                OnPropertyChanged(nameof(IsFilterChangeTimeSet));
                OnPropertyChanged(nameof(SelectedFilterChangeTimeOption));
            }
        }

        public Int32 FilterChangeTimeMinutes
        {
            get => _filterChangeTimeMinutes;
            set
            {
                if (_filterChangeTimeMinutes == value)
                    return;

                _filterChangeTimeMinutes = value;
                OnPropertyChanged(nameof(FilterChangeTimeMinutes));
            }
        }

        public IObservableCollection<TmTagLookupTimeOption> FilterUpdateTimeOptions { get; }

        public TmTagLookupTimeOption SelectedFilterUpdateTimeOption
        {
            get => _selectedFilterUpdateTimeOption;
            set
            {
                if (Equals(_selectedFilterUpdateTimeOption, value))
                    return;

                _selectedFilterUpdateTimeOption = value;
                // IsFilterUpdateTimeSet depends on this selection, so it is notified as well.
                OnPropertyChanged(nameof(IsFilterUpdateTimeSet));
                OnPropertyChanged(nameof(SelectedFilterUpdateTimeOption));
            }
        }

        public Int32 FilterUpdateTimeMinutes
        {
            get => _filterUpdateTimeMinutes;
            set
            {
                if (_filterUpdateTimeMinutes == value)
                    return;

                _filterUpdateTimeMinutes = value;
                OnPropertyChanged(nameof(FilterUpdateTimeMinutes));
            }
        }

        public IObservableCollection<TmTagLookupFlag> FilterFlags { get; }
        public IObservableCollection<TmTagLookupClass> FilterClasses { get; }

        public String FilterName
        {
            get => _filterName;
            set
            {
                if (String.Equals(_filterName, value, StringComparison.Ordinal))
                    return;

                _filterName = value;
                OnPropertyChanged(nameof(FilterName));
            }
        }

        public IObservableCollection<TmAnalog> TmAnalogs { get; }
        private ICommand UpdateCommand { get; }

        public TmAnalogFilter Filter
        {
            get => _filter;
            set
            {
                if (Equals(_filter, value))
                    return;

                _filter = value;
                // IsFilterOn only tests Filter for null, so it changes whenever Filter does.
                OnPropertyChanged(nameof(IsFilterOn));
                OnPropertyChanged(nameof(Filter));
            }
        }

        public Boolean IsTmAddrVisible { get; }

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

        protected override Object CreateSerializationDocumentContext()
        {
            // With no filter, nothing is saved, and a reopened document keeps the defaults set in
            // the constructor.
            return Filter is null
                ? null
                : new TmAnalogLookupContext { Filter = Filter };
        }

        protected override void CustomizeImpl(Boolean inLoading, DocumentCustomizationPoint point, VarKey docId, Object documentContext)
        {
            if (documentContext is TmAnalogLookupContext context)
            {
                // Filter must be set first, because UpdateUiFromFilter reads it. No lookup starts
                // here.
                Filter = context.Filter;
                UpdateUiFromFilter();
            }
        }

        protected override IList<HotKeyPresentation> CreateHotKeys()
        {
            return new[]
            {
                HotKeyPresentation.Create(Key.F5, UpdateCommand, "Обновить список измерений")
            };
        }

        protected override void OnViewLoaded(Object view)
        {
            base.OnViewLoaded(view);
            // The view is kept for Update, which asks it to re-measure the grid columns. The field
            // stays null if the view does not implement ITmAnalogLookupDocumentView.
            _view = view as ITmAnalogLookupDocumentView;
        }

        public Boolean IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public Boolean IsFilterOn => Filter != null;

        /// <summary>
        /// This is false when no option is selected or when the selected option's Option holds no
        /// value.
        /// </summary>
        public Boolean IsFilterChangeTimeSet => SelectedFilterChangeTimeOption?.Option.HasValue ?? false;

        public Boolean IsFilterUpdateTimeSet => SelectedFilterUpdateTimeOption?.Option.HasValue ?? false;

        public void ResetFilterToDefault()
        {
            Filter = null;
            FilterName = null;
            FilterChangeTimeMinutes = 60; // 1 час
            SelectedFilterChangeTimeOption = FilterChangeTimeOptions.FirstOrDefault();
            FilterUpdateTimeMinutes = 60; // 1 час
            SelectedFilterUpdateTimeOption = FilterUpdateTimeOptions.FirstOrDefault();
            // Every flag and class is unchecked and the shown rows are dropped. With Filter now
            // null, Update does nothing until a new filter is applied.
            FilterFlags.ForEach(f => f.IsChecked = false);
            FilterClasses.ForEach(f => f.IsChecked = false);
            TmAnalogs.Clear();
        }

        public void ApplyFilterFromUi()
        {
            // The filter is built from the current UI state. A null selection passes a null option
            // type, and only checked flags and classes are added. A null from the final 'as' cast
            // reaches the check below.
            var newFilter = TmAnalogFilter.Create()
                .AddChangeTime(optionType: SelectedFilterChangeTimeOption?.Option,
                    minutes: FilterChangeTimeMinutes)
                .AddUpdateTime(optionType: SelectedFilterUpdateTimeOption?.Option,
                    minutes: FilterUpdateTimeMinutes)
                .AddFlags(FilterFlags.Where(f => f.IsChecked).Select(f => f.Flag))
                .AddClassIdList(FilterClasses.Where(f => f.IsChecked).Select(f => f.Id))
                as TmAnalogFilter;

            // If nothing was selected, the filter is cleared and no lookup runs. Rows from the
            // previous lookup stay in TmAnalogs.
            if (TmAnalogFilter.IsNullOrEmpty(newFilter))
            {
                Filter = null;
                return;
            }

            Filter = newFilter;
            // A non-empty filter triggers a lookup right away, so applying the filter also
            // searches.
            Update();
        }

        private void UpdateUiFromFilter()
        {
            // This method only checks boxes and selects options to match Filter. It never unchecks
            // anything, so entries that were checked beforehand stay checked.
            if (Filter is null)
                return;

            FilterClasses.Where(f => Filter.ClassIdList.Contains(f.Id))
                .ForEach(f => f.IsChecked = true);
            // A flag is checked when every bit of its value is present in Filter.Flags.
            FilterFlags.Where(f => Filter.Flags.HasFlag(f.Flag))
                .ForEach(f => f.IsChecked = true);
            if (Filter.ChangeTimeOption != null)
            {
                // If no listed option equals the saved one, FirstOrDefault gives null and
                // IsFilterChangeTimeSet becomes false.
                SelectedFilterChangeTimeOption = FilterChangeTimeOptions
                    .FirstOrDefault(f =>
                        Nullable.Equals(f.Option, Filter.ChangeTimeOption));
                // Minutes are restored only when a change-time option was saved. Otherwise the
                // current value stays.
                FilterChangeTimeMinutes = Filter.ChangeTimeMinutes;
            }

            if (Filter.UpdateTimeOption != null)
            {
                SelectedFilterUpdateTimeOption = FilterUpdateTimeOptions
                    .FirstOrDefault(f =>
                        Nullable.Equals(f.Option, Filter.UpdateTimeOption));
                FilterUpdateTimeMinutes = Filter.UpdateTimeMinutes;
            }
        }

        protected override void OnPollingActivated(Boolean isFirst)
        {
            // Each activation reruns the lookup before subscribing. The subscription then delivers
            // EventAggregatorTmAddr messages to HandleAsync on a background thread.
            Update();
            _eventAggregator.SubscribeOnBackgroundThread(this);
        }

        protected override void OnPollingDeactivated(Boolean isLast)
        {
            // After unsubscribing, address messages no longer move the highlight while the
            // document is inactive.
            _eventAggregator.Unsubscribe(this);
        }

        public async void Update()
        {
            // Without a filter, Update returns before touching IsBusy or the list.
            if (!IsFilterOn)
                return;

            // Example: calls A and B get versions 1 and 2. When A's await completes after B has
            // started, 1 != 2, so A returns without adding rows. Only the latest call fills the
            // list and clears IsBusy.
            var version = ++_updateVersion;
            IsBusy = true;
            // The list is emptied before the await so that old rows are not shown while the lookup
            // runs.
            TmAnalogs.Clear();
            var tmAnalogs = await _api.LookupAnalogs(Filter);
            if (version != _updateVersion)
                return;
            // A null lookup result counts as no matches.
            TmAnalogs.AddRange(tmAnalogs ?? Array.Empty<TmAnalog>());
            // Column widths are re-measured on the UI thread once the new rows are in.
            Execute.OnUIThread(() => _view.InvalidateGridViewColumnsWidth());
            IsBusy = false;
        }

        public async void OpenReportAll()
        {
            if (TmAnalogs.Count == 0)
                return;

            // ToList passes a separate list, so later Update calls do not change what the report
            // receives.
            await _shell.OpenReportInNewTab(TmAnalogs.ToList());
        }

        public void CopyNameToClipboard(TmTag tmTag)
        {
            Clipboard.SetText(tmTag.Name);
            ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
        }

        public void CopyTmAddrToClipboard(TmTag tmTag)
        {
            // The address goes to the clipboard as a data object from
            // AppDataFormats.CreateDataObject, not through SetText as the name does.
            Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
            ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        public async void AddToQuickList(TmTag tmTag)
        {
            await _shell.AddToQuickTmTagList(tmTag.TmAddr);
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
            // Every subscriber to EventAggregatorTmAddr receives the address and name. While
            // polling is active this document is one of them, so its HandleAsync highlights the
            // same address.
            await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr { TmAddr = tmTag.TmAddr, Name = tmTag.Name });
            ShowToast($"Адрес будет использован для привязки на схеме");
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

        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
        {
            // Only the highlight changes. The setter raises its change notification on the thread
            // that delivered the message.
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            // The tool panel receives this view model as its owner.
            return new TmAnalogLookupTools(this);
        }
    }
}

/*
 * Holds the editable state of an events-archive filter side panel and converts it to and from a
 * TmEventFilter. WriteUi copies a filter into the bindable properties: from the owner's current
 * filter each time the panel is shown, or from a stored template. ToFilter builds a new filter
 * from those properties. ApplyFilter hands that filter to the owner's UpdateAsync, and the
 * template members save it through DbService and announce it through MqService. SetOwner must be
 * called first; until then the selection dialogs, ApplyFilter and the refresh on show do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Events.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Data;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    /// <summary>
    /// The NonShared creation policy gives every import a separate instance, so each one keeps its
    /// own filter state.
    /// </summary>
    [RegularDocument(302, typeof(IEventsArchiveFilterDocument))]
    [Export(typeof(IEventsArchiveFilterDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class EventsArchiveFilterDocumentViewModel : AppBaseNs.ShellServices.Document,
                                                               IEventsArchiveFilterDocument, IOrderParentContextResources
    {
        #region Fields.
        /// <summary>
        /// Kept from the constructor and used for the selection dictionaries, the template list and
        /// template storage.
        /// </summary>
        private IInfrastructure _infr;
        /// <summary>
        /// Null until SetOwner is called; every use is guarded by a null check or the
        /// null-conditional operator.
        /// </summary>
        private IEventsArchiveDocument _owner;
        /// <summary>
        /// Set in OnViewLoaded and stays null if the loaded view does not implement the view
        /// interface, so each call on it goes through ?.
        /// </summary>
        private IEventsArchiveFilterDocumentView _view;

        private TmEventSource _selectedEventSource;

        public TmEventSource SelectedEventSource
        {
            get { return _selectedEventSource; }
            // The three visibility properties are computed from this value, so they are notified
            // together with it; without that, bound panels would keep their old visibility.
            set
            {
                if (_selectedEventSource == value) { return; }
                _selectedEventSource = value;
                OnPropertyChanged(nameof(IsFilterTypeVisible));
                OnPropertyChanged(nameof(IsFilterCategoryVisible));
                OnPropertyChanged(nameof(IsFilterTmClassesVisible));
                OnPropertyChanged(nameof(SelectedEventSource));
            }
        }
        /// <summary>
        /// Offers every TmEventSource value to the source selector.
        /// </summary>
        public EnumDataSource EventSources { get; } = new EnumDataSource { EnumType = typeof(TmEventSource) };

        private bool _isTemplatesVisible;

        /// <summary>
        /// Switched by ToggleTemplatesVisibility, which also creates and refreshes the template
        /// list when it becomes visible.
        /// </summary>
        public bool IsTemplatesVisible
        {
            get { return _isTemplatesVisible; }
            set
            {
                if (_isTemplatesVisible == value) { return; }
                _isTemplatesVisible = value;
                OnPropertyChanged(nameof(IsTemplatesVisible));
            }
        }

        private bool _isAddTemplateDialogVisible;

        /// <summary>
        /// Switched by ToggleAddTemplateDialog and set back to false after AddTemplate saves a
        /// template.
        /// </summary>
        public bool IsAddTemplateDialogVisible
        {
            get { return _isAddTemplateDialogVisible; }
            set
            {
                if (_isAddTemplateDialogVisible == value) { return; }
                _isAddTemplateDialogVisible = value;
                OnPropertyChanged(nameof(IsAddTemplateDialogVisible));
            }
        }

        private string _newTemplateName;

        public string NewTemplateName
        {
            get { return _newTemplateName; }
            set
            {
                // The comparison is ordinal and treats null and empty as different, so
                // AddTemplate's assignment of string.Empty after a null still raises a
                // notification.
                if (string.Equals(_newTemplateName, value, StringComparison.Ordinal)) { return; }
                _newTemplateName = value;
                OnPropertyChanged(nameof(NewTemplateName));
            }
        }

        #endregion

        #region Visible.
        /// <summary>
        /// Type checkboxes are shown only for the All and Tc sources. For example, choosing Placard
        /// hides them and shows only the category filter.
        /// </summary>
        public bool IsFilterTypeVisible
        {
            get
            {
                return SelectedEventSource == TmEventSource.All || SelectedEventSource == TmEventSource.Tc;
            }
        }

        /// <summary>
        /// Categories are shown for All and Placard, so choosing Tc hides them.
        /// </summary>
        public bool IsFilterCategoryVisible
        {
            get
            {
                return SelectedEventSource == TmEventSource.All || SelectedEventSource == TmEventSource.Placard;
            }
        }

        /// <summary>
        /// Same condition as IsFilterTypeVisible: TS classes are offered only for All and Tc.
        /// </summary>
        public bool IsFilterTmClassesVisible
        {
            get
            {
                return SelectedEventSource == TmEventSource.All || SelectedEventSource == TmEventSource.Tc;
            }
        }
        #endregion

        private System.DateTime? _filterStartTime;

        /// <summary>
        /// Null is allowed and is passed to the TmEventFilter constructor unchanged.
        /// Nullable.Equals treats two nulls as equal, so re-assigning null raises no notification.
        /// </summary>
        public System.DateTime? FilterStartTime
        {
            get { return _filterStartTime; }
            set
            {
                if (Nullable.Equals(_filterStartTime, value)) { return; }
                _filterStartTime = value;
                OnPropertyChanged(nameof(FilterStartTime));
            }
        }

        private System.DateTime? _filterEndTime;

        public System.DateTime? FilterEndTime
        {
            get { return _filterEndTime; }
            set
            {
                if (Nullable.Equals(_filterEndTime, value)) { return; }
                _filterEndTime = value;
                OnPropertyChanged(nameof(FilterEndTime));
            }
        }
        /// <summary>
        /// These four collections are created once in the constructor. Their items are re-checked
        /// in place and never replaced, so bindings to them stay valid.
        /// </summary>
        public IObservableCollection<FilterTypeItem> FilterTypeItems { get; }
        public IObservableCollection<FilterCategoryItem> FilterCategoryItems { get; }
        public IObservableCollection<FilterImportanceItem> FilterImportanceItems { get; }
        public IObservableCollection<FilterEventTagItem> FilterEventTagItems { get; }

        /// <summary>
        /// Never null: SetPlacardTypeIds always replaces it with a fresh list, empty when given
        /// null.
        /// </summary>
        private List<int> _placardTypeIds = new List<int>();
        /// <summary>
        /// Starts with the helper's "not set" text; after that it is rewritten only by
        /// UpdatePlacardTypeFilterText.
        /// </summary>
        private string _placardTypeFilterText = EventFilterSelectionHelper.NotSetText("Типы плакатов");

        private string _filterTmAddrList;

        /// <summary>
        /// Comma-separated address text. ToFilter splits it on commas and silently drops pieces
        /// that TmAddr.TryParse rejects.
        /// </summary>
        public string FilterTmAddrList
        {
            get { return _filterTmAddrList; }
            set
            {
                if (string.Equals(_filterTmAddrList, value, StringComparison.Ordinal)) { return; }
                _filterTmAddrList = value;
                OnPropertyChanged(nameof(FilterTmAddrList));
            }
        }

        private bool _filterExcludeFromReserve;

        public bool FilterExcludeFromReserve
        {
            get { return _filterExcludeFromReserve; }
            set
            {
                if (_filterExcludeFromReserve == value) { return; }
                _filterExcludeFromReserve = value;
                OnPropertyChanged(nameof(FilterExcludeFromReserve));
            }
        }

        private bool _filterHasNoteComment;

        public bool FilterHasNoteComment
        {
            get { return _filterHasNoteComment; }
            set
            {
                if (_filterHasNoteComment == value) { return; }
                _filterHasNoteComment = value;
                OnPropertyChanged(nameof(FilterHasNoteComment));
            }
        }

        private bool _filterHasNoteTime;

        public bool FilterHasNoteTime
        {
            get { return _filterHasNoteTime; }
            set
            {
                if (_filterHasNoteTime == value) { return; }
                _filterHasNoteTime = value;
                OnPropertyChanged(nameof(FilterHasNoteTime));
            }
        }
        /// <summary>
        /// The private setter means the text changes only through SetPlacardTypeIds, which keeps it
        /// in step with the id list.
        /// </summary>
        public string PlacardTypeFilterText
        {
            get
            {
                return _placardTypeFilterText;
            }

            private set
            {
                if (string.Equals(_placardTypeFilterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _placardTypeFilterText = value;
                OnPropertyChanged(nameof(PlacardTypeFilterText));
            }
        }

        private string _placardTypeFilterTooltip = EventFilterSelectionHelper.NotSetText("Типы плакатов");

        public string PlacardTypeFilterTooltip
        {
            get
            {
                return _placardTypeFilterTooltip;
            }

            private set
            {
                if (string.Equals(_placardTypeFilterTooltip, value, StringComparison.Ordinal))
                {
                    return;
                }

                _placardTypeFilterTooltip = value;
                OnPropertyChanged(nameof(PlacardTypeFilterTooltip));
            }
        }

        private bool _hasPlacardTypeFilter;

        /// <summary>
        /// True exactly when the placard id list is non-empty, as set by SetPlacardTypeIds.
        /// </summary>
        public bool HasPlacardTypeFilter
        {
            get
            {
                return _hasPlacardTypeFilter;
            }

            private set
            {
                if (_hasPlacardTypeFilter == value)
                {
                    return;
                }

                _hasPlacardTypeFilter = value;
                OnPropertyChanged(nameof(HasPlacardTypeFilter));
            }
        }

        /// <summary>
        /// Same arrangement as the placard ids: never null, and replaced only through
        /// SetTmStatusClassIds.
        /// </summary>
        private List<int> _tmStatusClassIds = new List<int>();
        private string _tmStatusClassFilterText = EventFilterSelectionHelper.NotSetText("Классы ТС событий");

        /// <summary>
        /// Updated only through SetTmStatusClassIds and UpdateTmStatusClassFilterText.
        /// </summary>
        public string TmStatusClassFilterText
        {
            get
            {
                return _tmStatusClassFilterText;
            }

            private set
            {
                if (string.Equals(_tmStatusClassFilterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tmStatusClassFilterText = value;
                OnPropertyChanged(nameof(TmStatusClassFilterText));
            }
        }

        private string _tmStatusClassFilterTooltip = EventFilterSelectionHelper.NotSetText("Классы ТС событий");

        public string TmStatusClassFilterTooltip
        {
            get
            {
                return _tmStatusClassFilterTooltip;
            }

            private set
            {
                if (string.Equals(_tmStatusClassFilterTooltip, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tmStatusClassFilterTooltip = value;
                OnPropertyChanged(nameof(TmStatusClassFilterTooltip));
            }
        }

        private bool _hasTmStatusClassFilter;

        /// <summary>
        /// True exactly when at least one TS class id is selected.
        /// </summary>
        public bool HasTmStatusClassFilter
        {
            get
            {
                return _hasTmStatusClassFilter;
            }

            private set
            {
                if (_hasTmStatusClassFilter == value)
                {
                    return;
                }

                _hasTmStatusClassFilter = value;
                OnPropertyChanged(nameof(HasTmStatusClassFilter));
            }
        }
        /// <summary>
        /// Created and started in the constructor and released in ReleaseManagedResources.
        /// </summary>
        public ChannelRtuSelectionViewModel ChannelRtuSelection { get; }

        private TemplateListViewModel _templateList;

        /// <summary>
        /// Stays null until the template panel is first shown; AddTemplate and
        /// ReleaseManagedResources check for null.
        /// </summary>
        public TemplateListViewModel TemplateList
        {
            get { return _templateList; }
            private set
            {
                if (Equals(_templateList, value)) { return; }
                _templateList = value;
                OnPropertyChanged(nameof(TemplateList));
            }
        }

        /// <summary>
        /// Order matters here: the item collections and ChannelRtuSelection must exist before
        /// ResetControlsToDefaults, which iterates the collections and calls SetSelection(null) on
        /// the selection.
        /// </summary>
        [ImportingConstructor]
        public EventsArchiveFilterDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "Фильтр архива событий";
            FilterTypeItems = FilterTypeItem.CreateCollection();
            FilterCategoryItems = FilterCategoryItem.CreateCollection();
            FilterImportanceItems = FilterImportanceItem.CreateCollection();
            FilterEventTagItems = FilterEventTagItem.CreateCollection(infr);
            ChannelRtuSelection = new ChannelRtuSelectionViewModel(infr);
            ChannelRtuSelection.StartInitialization();

            ResetControlsToDefaults();
        }

        #region Overridings.
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // An 'as' cast, so a view of another type leaves _view null instead of throwing.
            _view = view as IEventsArchiveFilterDocumentView;
            _view?.OnModelLoaded(this);
        }
        #endregion

        #region Interface members.

        /// <summary>
        /// Установка значений на форме "Фильтр архива событий" по умолчанию.
        /// </summary>
        public void ResetControlsToDefaults()
        {
            // After a reset, every type, category and importance is checked and every tag is
            // unchecked. Because ToFilter skips a group when IsAllTheSameOfCheck returns true and
            // adds only checked tags, a filter built right after a reset gets no type, category,
            // importance or tag restriction.
            SelectedEventSource = TmEventSource.All;
            FilterStartTime = TmEventFilterHelper.GetDefaultStartTime();
            FilterEndTime = TmEventFilterHelper.GetDefaultEndTime();
            FilterTypeItems.ForEach(x => { x.IsChecked = true; });
            FilterCategoryItems.ForEach(x => { x.IsChecked = true; });
            FilterImportanceItems.ForEach(x => { x.IsChecked = true; });
            FilterEventTagItems.ForEach(x => { x.IsChecked = false; });
            // Null gives empty id lists, which also resets the "has filter" flags and the summary
            // texts.
            SetPlacardTypeIds(null);
            SetTmStatusClassIds(null);
            FilterTmAddrList = null;
            FilterExcludeFromReserve = false;
            ChannelRtuSelection.SetSelection(null);
            FilterHasNoteComment = false;
            FilterHasNoteTime = false;
        }

        /// <summary>
        /// Установка владельца.
        /// </summary>
        public void SetOwner(IEventsArchiveDocument owner)
        {
            _owner = owner;
        }
        /// <summary>
        /// Every time the panel is shown it reloads the owner's current filter, so any edits that
        /// were not applied are replaced by what the owner holds.
        /// </summary>
        protected override bool SideDocument_OnShow()
        {
            RefreshModelAndView();
            return base.SideDocument_OnShow();
        }

        private void RefreshModelAndView()
        {
            // With no owner, or an owner whose Filter is null, WriteUi returns at once and the
            // form keeps its values.
            var filter = _owner?.Filter;
            WriteUi(filter, applyTimes: true, applyAddr: true);
        }

        /// <summary>
        /// applyTimes is false when a template is loaded, so the chosen time range survives;
        /// applyAddr decides whether the address text is overwritten.
        /// </summary>
        private void WriteUi(TmEventFilter filter, bool applyTimes, bool applyAddr)
        {
            if (filter == null)
            {
                return;
            }

            if (applyTimes)
            {
                FilterStartTime = filter.StartTime;
                FilterEndTime = filter.EndTime;
            }

            SelectedEventSource = filter.Source;
            // Types == None marks every type item as checked, the same shape ToFilter produces
            // when all items match. Otherwise an item is checked only if its flag is set. For
            // example, Types = A|B checks only A and B.
            FilterTypeItems.ForEach(x => x.IsChecked = filter.Types == TmEventTypes.None || filter.Types.HasFlag(x.Type));
            // IsConformCategory decides each category checkbox from the filter's category set.
            FilterCategoryItems.ForEach(x => x.IsChecked = filter.IsConformCategory(x.Category));
            SetPlacardTypeIds(filter.PlacardTypeIds);
            // Same rule as the types: None checks every importance item, otherwise only the flags
            // that are present.
            FilterImportanceItems.ForEach(x => x.IsChecked = filter.Importances == TmEventImportances.None || filter.Importances.HasFlag(x.Importance));
            SetTmStatusClassIds(filter.TmStatusClassIdList);
            ChannelRtuSelection.SetSelection(filter.ChannelAndRtuCollection);
            if (applyAddr)
            {
                // Joined with the comma that ToFilter splits on, so the text round-trips; an empty
                // address list gives an empty string.
                FilterTmAddrList = String.Join(",", filter.TmAddrList.Select(addr => addr.ToString()));
            }
            FilterExcludeFromReserve = filter.ExcludeFromReserve;
            FilterHasNoteComment = filter.HasNoteComment;
            FilterHasNoteTime = filter.HasNoteTime;
            // A tag is checked only if its id is in NoteTagIds; an empty set unchecks all of them,
            // as a reset does.
            FilterEventTagItems.ForEach(x => x.IsChecked = filter.NoteTagIds.Contains(x.Id));

            RefreshView();
			// Makes WPF re-query CanExecute on its commands, so buttons reflect the many
			// properties just changed.
			CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Формирование фильтра по значениям на форме.
        /// </summary>
        private TmEventFilter ToFilter()
        {
            // ToFilter always creates a new filter object, so later edits to the form do not
            // change a filter already handed to the owner or saved.
            var filter = new TmEventFilter(FilterStartTime, FilterEndTime)
            {
                Source = SelectedEventSource,
            };

            // When IsAllTheSameOfCheck returns true, Types keeps its initial value. Otherwise the
            // checked flags are ORed together; for example, checking only A and C of three types
            // gives A|C.
            if (!FilterTypeItem.IsAllTheSameOfCheck(FilterTypeItems))
            {
                FilterTypeItems.Where(x => x.IsChecked).ForEach(x => { filter.Types |= x.Type; });
            }

            // Categories follow the same rule: the set is filled only when the items are not all
            // the same.
            if (!FilterCategoryItem.IsAllTheSameOfCheck(FilterCategoryItems))
            {
                FilterCategoryItems.Where(x => x.IsChecked).ForEach(x => { filter.Categories.Add(x.Category); });
            }

            // Copied as-is; an empty list adds no placard ids.
            filter.PlacardTypeIds.AddRange(_placardTypeIds);

            if (!FilterImportanceItem.IsAllTheSameOfCheck(FilterImportanceItems))
            {
                FilterImportanceItems.Where(x => x.IsChecked).ForEach(x => { filter.Importances |= x.Importance; });
            }

            // The TS class ids are appended to the list returned by EnsureTmStatusClassIdList.
            filter.EnsureTmStatusClassIdList().AddRange(_tmStatusClassIds);
            filter.ChannelAndRtuCollection = ChannelRtuSelection.GetSelection();
            // A null text adds no addresses. For "x,y", where y fails to parse, only x is added
            // and no error is reported.
            FilterTmAddrList?.Split(',').ForEach(tmAddrString =>
            {
                if (TmAddr.TryParse(tmAddrString, out var addr))
                {
                    filter.AddTmAddr(addr);
                }
            });
            filter.ExcludeFromReserve = FilterExcludeFromReserve;
            filter.HasNoteComment = FilterHasNoteComment;
            filter.HasNoteTime = FilterHasNoteTime;
            // Unlike the other groups, tags have no all-same shortcut: every checked tag id is
            // added and unchecked ones are left out.
            FilterEventTagItems.Where(x => x.IsChecked).ForEach(x => { filter.NoteTagIds.Add(x.Id); });
            return filter;
        }

        /// <summary>
        /// Установит фильтр на текущий час.
        /// </summary>
        public void SetFilterCurrentHour()
        {
            // Uses local time. At 14:37 the range becomes 14:00:00 to 14:59:59.
            var now = System.DateTime.Now;
            FilterStartTime = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            FilterEndTime = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, 59, 59);
        }

        /// <summary>
        /// Установит фильтр на предыдущий час.
        /// </summary>
        public void SetFilterPreviousHour()
        {
            var now = System.DateTime.Now;
            // AddHours moves both ends back across day boundaries. At 00:15 the range is 23:00:00
            // to 23:59:59 of the previous day.
            FilterStartTime = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(-1);
            FilterEndTime = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, 59, 59).AddHours(-1);
        }

        /// <summary>
        /// Установит фильтр на сегодняшнюю дату.
        /// </summary>
        public void SetFilterToday()
        {
            var now = System.DateTime.Now;
            // Covers the local calendar day from 00:00:00 to 23:59:59.
            FilterStartTime = new System.DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            FilterEndTime = new System.DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
        }

        /// <summary>
        /// Установит фильтр на вчерашнюю дату.
        /// </summary>
        public void SetFilterYesterday()
        {
            var now = System.DateTime.Now;
            // AddDays handles month and year boundaries. On the first of March this gives the last
            // day of February.
            FilterStartTime = new System.DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(-1);
            FilterEndTime = new System.DateTime(now.Year, now.Month, now.Day, 23, 59, 59).AddDays(-1);
        }

        /// <summary>
        /// Выделит все типы событий.
        /// </summary>
        public void SelectAllTypes()
        {
            // Every item is set to checked; ToFilter ORs in checked types only when
            // IsAllTheSameOfCheck returns false.
            FilterTypeItems.ForEach(i => i.IsChecked = true);
        }

        /// <summary>
        /// Снимет выделение со всех типов событий.
        /// </summary>
        public void UnselectAllTypes()
        {
            FilterTypeItems.ForEach(i => i.IsChecked = false);
        }

        /// <summary>
        /// Выделит все категории событий.
        /// </summary>
        public void SelectAllCategories()
        {
            FilterCategoryItems.ForEach(i => i.IsChecked = true);
        }

        /// <summary>
        /// Снимет выделение со всех категорий событий.
        /// </summary>
        public void UnselectAllCategories()
        {
            FilterCategoryItems.ForEach(i => i.IsChecked = false);
        }

        /// <summary>
        /// Выделит все важности событий.
        /// </summary>
        public void SelectAllImportances()
        {
            FilterImportanceItems.ForEach(i => i.IsChecked = true);
        }

        /// <summary>
        /// Снимет выделение со всех важностей событий.
        /// </summary>
        public void UnselectAllImportances()
        {
            FilterImportanceItems.ForEach(i => i.IsChecked = false);
        }

        /// <summary>
        /// Выделит все метки событий.
        /// </summary>
        public void SelectAllEventTags()
        {
            FilterEventTagItems.ForEach(i => i.IsChecked = true);
        }

        /// <summary>
        /// Снимет выделение со всех меток событий.
        /// </summary>
        public void UnselectAllEventTags()
        {
            FilterEventTagItems.ForEach(i => i.IsChecked = false);
        }

        /// <summary>
        /// async void: this is called from the UI without being awaited. The current ids are passed
        /// in as the starting selection.
        /// </summary>
        public async void ShowPlacardTypeSelectionDialog()
        {
            if (_owner == null)
            {
                return;
            }

            // The dictionary is read through the infrastructure each time the dialog opens.
            var values = EventFilterSelectionHelper.GetPlacardTypeValues(_infr);
            var selectedIds = await EventFilterSelectionHelper.SelectIdsAsync(
                _owner,
                values,
                _placardTypeIds,
                "Типы плакатов",
                "Фильтр применится только для действий с плакатами, остальные действия попадут в выборку",
                "Справочник типов плакатов пуст");

            // A null result leaves the current selection, flag and texts untouched.
            if (selectedIds == null)
            {
                return;
            }

            SetPlacardTypeIds(selectedIds);
        }

        /// <summary>
        /// Same flow as the placard dialog. Passing null as the last argument gives the helper no
        /// empty-dictionary message.
        /// </summary>
        public async void ShowTmStatusClassSelectionDialog()
        {
            if (_owner == null)
            {
                return;
            }

            var values = EventFilterSelectionHelper.GetTmStatusClassValues(_infr);
            var selectedIds = await EventFilterSelectionHelper.SelectIdsAsync(
                _owner,
                values,
                _tmStatusClassIds,
                "Классы ТС событий",
                "Фильтр применится только к событиям ТС, действия пользователей по классам не фильтруются",
                null);

            // Null leaves the current class selection as it is.
            if (selectedIds == null)
            {
                return;
            }

            SetTmStatusClassIds(selectedIds);
        }

        private void SetPlacardTypeIds(IEnumerable<int> ids)
        {
            // ToList copies the ids, so later changes to the caller's sequence do not alter this
            // selection; null becomes an empty list.
            _placardTypeIds = ids == null ? new List<int>() : ids.ToList();
            // The flag is set before the text is rebuilt, and both always follow the list that was
            // just assigned.
            HasPlacardTypeFilter = _placardTypeIds.Count > 0;
            UpdatePlacardTypeFilterText();
        }

        private void SetTmStatusClassIds(IEnumerable<int> ids)
        {
            _tmStatusClassIds = ids == null ? new List<int>() : ids.ToList();
            HasTmStatusClassFilter = _tmStatusClassIds.Count > 0;
            UpdateTmStatusClassFilterText();
        }

        private void UpdatePlacardTypeFilterText()
        {
            // The text and the tooltip are built from the same freshly read dictionary and the
            // current ids.
            var values = EventFilterSelectionHelper.GetPlacardTypeValues(_infr);
            PlacardTypeFilterText = EventFilterSelectionHelper.GetText(values, _placardTypeIds, "Типы плакатов");
            PlacardTypeFilterTooltip = EventFilterSelectionHelper.GetTooltip(values, _placardTypeIds, "Типы плакатов");
        }

        private void UpdateTmStatusClassFilterText()
        {
            var values = EventFilterSelectionHelper.GetTmStatusClassValues(_infr);
            TmStatusClassFilterText = EventFilterSelectionHelper.GetText(values, _tmStatusClassIds, "Классы ТС событий");
            TmStatusClassFilterTooltip = EventFilterSelectionHelper.GetTooltip(values, _tmStatusClassIds, "Классы ТС событий");
        }

        /// <summary>
        /// async void, so exceptions from the owner's update are caught and logged here; outside
        /// this try they would reach the UI synchronization context. The filter is built before the
        /// await, so edits made while the update runs are not included.
        /// </summary>
        public async void ApplyFilter()
        {
            if (_owner == null)
            {
                return;
            }

            var filter = ToFilter();
            try
            {
                await _owner.UpdateAsync(filter);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка запроса архива событий");
            }
        }

        #endregion
        #region Template management.

        /// <summary>
        /// The template list is created and initialized on first display only. Every later display
        /// invalidates and reactivates it, so templates added elsewhere appear.
        /// </summary>
        public void ToggleTemplatesVisibility()
        {
            IsTemplatesVisible = !IsTemplatesVisible;
            if (IsTemplatesVisible)
            {
                if (TemplateList == null)
                {
                    TemplateList = new TemplateListViewModel(this, _infr);
                    TemplateList.Initialize();
                    NotifyOfPropertyChange(() => TemplateList);
                }

                TemplateList.Invalidate();
                TemplateList.Activate();
            }
            NotifyOfPropertyChange(() => IsTemplatesVisible);
        }

        /// <summary>
        /// Focus moves to the name box only when the dialog opens, and only if a view has been
        /// loaded.
        /// </summary>
        public void ToggleAddTemplateDialog()
        {
            IsAddTemplateDialogVisible = !IsAddTemplateDialogVisible;
            if (IsAddTemplateDialogVisible)
            {
                _view?.SetFocusToNewTemplateNameTextBox();
            }
        }
        
        /// <summary>
        /// Blank or whitespace names are ignored. The template is stored through DbService, and the
        /// returned id and name are published over MqService. The name is then cleared and the
        /// dialog hidden. An existing list is invalidated, but reactivated only while the panel is
        /// visible.
        /// </summary>
        public async void AddTemplate()
        {
            if (string.IsNullOrWhiteSpace(NewTemplateName))
            {
                return;
            }
            var filter = ToFilter();
            if (filter == null)
            {
                return;
            }
            DbNamedItemDto templateDto = _infr.DbService.AddArchiveEventsFilterTemplate(filter, NewTemplateName);
            await _infr.MqService.PublishEventsArchiveTemplateAdded(templateDto.Id, templateDto.Name);
            NewTemplateName = string.Empty;
            IsAddTemplateDialogVisible = false;
            if (TemplateList == null)
            {
                return;
            }

            TemplateList.Invalidate();
            if (!IsTemplatesVisible)
            {
                return;
            }
            TemplateList.Activate();
        }

        public void UpdateTemplate(Guid templateId)
        {
            // Overwrites the stored template with the whole current form, including its time
            // range.
            TmEventFilter filter = ToFilter();
            if (filter == null)
            {
                return;
            }
            _infr.DbService.UpdateArchiveEventsFilterTemplate(templateId, filter);
        }
        
        public void ApplyTemplate(Template template)
        {
            if (template == null)
            {
                return;
            }

            // Loads a template while keeping the current time range; its addresses do replace the
            // address text.
            TmEventFilter filter = template.ToFilter();
            if (filter == null)
            {
                return;
            }

            WriteUi(filter, applyTimes: false, applyAddr: true);
        }

        public void ApplyTemplate(DbNamedItemDto dto, bool applyAddr)
        {
            if (dto == null)
            {
                return;
            }

            // The DTO is converted through DbService; the caller decides whether addresses are
            // applied, and the times are always kept.
            TmEventFilter filter = DbService.DtoToEventFilter(dto);
            if (filter == null)
            {
                return;
            }

            WriteUi(filter, applyTimes: false, applyAddr: applyAddr);
        }        

        #endregion
        
        #region base class disposals
        protected override void ReleaseManagedResources()
        {
            // The child view models are released before the base class releases its own resources;
            // TemplateList may still be null if it was never shown.
            ChannelRtuSelection?.FinalDispose();
            TemplateList?.FinalDispose();
            base.ReleaseManagedResources();
        }

        #endregion
    }
}

/*
 * Holds the editable state of the event-archive filter panel and converts it to and from a
 * TmEventFilter. When the side panel is shown, RefreshModelAndView copies the owner's current
 * filter into these properties through WriteUi. ApplyFilter goes the other way: it builds a filter
 * with ToFilter and passes it to the owner's UpdateAsync. Templates reuse both paths: AddTemplate
 * and UpdateTemplate store ToFilter's result through the database service, and ApplyTemplate feeds
 * a stored filter back into WriteUi without its times. SetOwner has to be called first, because
 * with no owner both the refresh and ApplyFilter return without doing anything.
 */
using AppBaseNs;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Events.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Data;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents
{
	[RegularDocument(302, typeof(IArchEventsFilterDocument))]
	[Export(typeof(IArchEventsFilterDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class ArchEventsFilterVm : Document, IArchEventsFilterDocument
	{
		#region Вспомогательные объекты
		private IInfrastructure _infr;
		private IArchEventsDocument _owner;
		private IArchEventsFilterDocumentView _view;
		#endregion




		#region Параметры отображения журнала событий

		public EnumDataSource EventSources { get; } = new EnumDataSource()
		{
			EnumType = typeof(TmEventSource)
		};

		/// <summary>
		/// Besides its own notice, the setter raises notices for the three Is...Visible properties,
		/// because they are computed from this value and have no setters of their own.
		/// </summary>
		public TmEventSource SelectedEventSource
		{
			get => _selectedEventSource;
			set
			{
				if (_selectedEventSource == value)
					return;

				_selectedEventSource = value;

				OnPropertyChanged(() => IsFilterTypeVisible);
				OnPropertyChanged(() => IsFilterCategoryVisible);
				OnPropertyChanged(() => IsFilterTmClassesVisible);
				OnPropertyChanged(() => SelectedEventSource);
			}
		}
		private TmEventSource _selectedEventSource;

		#endregion

		#region Фильтр

		#region Шаблоны фильтров

		public bool IsTemplatesVisible
		{
			get => _isTemplatesVisible;
			set
			{
				if (_isTemplatesVisible == value)
					return;

				_isTemplatesVisible = value;
				OnPropertyChanged(() => IsTemplatesVisible);
			}
		}
		private bool _isTemplatesVisible;

		public bool IsAddTemplateDialogVisible
		{
			get => _isAddTemplateDialogVisible;
			set
			{
				if (_isAddTemplateDialogVisible == value)
					return;

				_isAddTemplateDialogVisible = value;
				OnPropertyChanged(() => IsAddTemplateDialogVisible);
			}
		}
		private bool _isAddTemplateDialogVisible;

		public string NewTemplateName
		{
			get => _newTemplateName;
			set
			{
				if (string.Equals(_newTemplateName, value, StringComparison.Ordinal))
					return;

				_newTemplateName = value;
				OnPropertyChanged(() => NewTemplateName);
			}
		}
		private string _newTemplateName;

		#endregion

		/// <summary>
		/// Type and class sections show for Rtu, the category section for Channel, and all three
		/// for Both; for example, choosing Channel hides the type and class sections.
		/// </summary>
		public bool IsFilterTypeVisible => SelectedEventSource == TmEventSource.Both || SelectedEventSource == TmEventSource.Rtu;
		public bool IsFilterCategoryVisible => SelectedEventSource == TmEventSource.Both || SelectedEventSource == TmEventSource.Channel;
		public bool IsFilterTmClassesVisible => SelectedEventSource == TmEventSource.Both || SelectedEventSource == TmEventSource.Rtu;

		public DateTime? FilterStartTime
		{
			get => _filterStartTime;
			set
			{
				if (_filterStartTime == value)
					return;

				_filterStartTime = value;
				OnPropertyChanged(() => FilterStartTime);
			}
		}
		private DateTime? _filterStartTime;

		public DateTime? FilterEndTime
		{
			get => _filterEndTime;
			set
			{
				if (_filterEndTime == value)
					return;

				_filterEndTime = value;
				OnPropertyChanged(() => FilterEndTime);
			}
		}
		private DateTime? _filterEndTime;

		public IObservableCollection<FilterTypeItem> FilterTypeItems { get; }
		public IObservableCollection<FilterCategoryItem> FilterCategoryItems { get; }
		public IObservableCollection<FilterImportanceItem> FilterImportanceItems { get; }
		public IObservableCollection<FilterClassItem> FilterClassItems { get; }

		/// <summary>
		/// Comma-separated address text; ToFilter parses it piece by piece and drops any piece that
		/// TmAddr.TryParse rejects, so a bad entry is ignored rather than reported.
		/// </summary>
		public string FilterTmAddrList
		{
			get => _filterTmAddrList;
			set
			{
				if (string.Equals(_filterTmAddrList, value, StringComparison.Ordinal))
					return;

				_filterTmAddrList = value;
				OnPropertyChanged(() => FilterTmAddrList);
			}
		}
		private string _filterTmAddrList;

		public bool FilterExcludeFromReserve
		{
			get => _filterExcludeFromReserve;
			set
			{
				if (_filterExcludeFromReserve == value)
					return;

				_filterExcludeFromReserve = value;
				OnPropertyChanged(() => FilterExcludeFromReserve);
			}
		}
		private bool _filterExcludeFromReserve;

		public ChannelRtuSelectionVm ChannelRtuSelectionVm => _channelRtuSelectionVm;
		private readonly ChannelRtuSelectionVm _channelRtuSelectionVm;
		#endregion

		#region Конструктор и реализация Screen

		/// <summary>
		/// The checkbox collections and the channel/RTU selector are created before
		/// ResetControlsToDefaults runs, because that method iterates all of them and would
		/// otherwise dereference null.
		/// </summary>
		[ImportingConstructor]
		public ArchEventsFilterVm(IInfrastructure infr)
		{
			_infr = infr;
			DisplayName = "Фильтр архива событий";

			FilterTypeItems = FilterTypeItem.CreateCollection();
			FilterCategoryItems = FilterCategoryItem.CreateCollection();
			FilterImportanceItems = FilterImportanceItem.CreateCollection();
			FilterClassItems = FilterClassItem.CreateCollection(infr);

			_channelRtuSelectionVm = new ChannelRtuSelectionVm(infr);
			_channelRtuSelectionVm.StartInitialization();

			ResetControlsToDefaults();
		}

		protected override void OnBaseCreated()
		{
			base.OnBaseCreated();
			OverrideViewType(typeof(ArchEventsFilterView));
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);

			// _view stays null if the view does not implement the interface;
			// ToggleAddTemplateDialog then simply skips moving focus.
			_view = view as IArchEventsFilterDocumentView;
			_view?.OnModelLoaded(this);
		}

		/// <summary>
		/// Every checkbox ends up checked, which WriteUi also produces for a filter with no
		/// restriction in that dimension.
		/// </summary>
		public void ResetControlsToDefaults()
		{
			SelectedEventSource = TmEventSource.Both;
			FilterStartTime = TmEventFilterHelper.GetDefaultStartTime();
			FilterEndTime = TmEventFilterHelper.GetDefaultEndTime();

			FilterTypeItems.ForEach(x => x.IsChecked = true);
			FilterCategoryItems.ForEach(x => x.IsChecked = true);
			FilterImportanceItems.ForEach(x => x.IsChecked = true);
			FilterClassItems.ForEach(x => x.IsChecked = true);

			FilterTmAddrList = null;
			FilterExcludeFromReserve = false;

			_channelRtuSelectionVm.SetSelection(null);
		}

		public void SetOwner(IArchEventsDocument owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Reloads the owner's filter every time the panel appears, so edits that were not applied
		/// are discarded.
		/// </summary>
		protected override bool SideDocument_OnShow()
		{
			RefreshModelAndView();
			return base.SideDocument_OnShow();
		}
		#endregion

		#region Фильтр

		private void RefreshModelAndView()
		{
			var filter = _owner?.Filter;

			WriteUi(filter, applyTimes: true, applyAddr: true);
		}

		/// <summary>
		/// With applyTimes false the user's current period is kept, which is how templates are
		/// applied. An item is checked when the flag set is None or contains its flag, or when the
		/// filter conforms to its category or class. For example, Types == None checks every type
		/// item.
		/// </summary>
		private void WriteUi(TmEventFilter filter, bool applyTimes, bool applyAddr)
		{
			if (filter == null)
				return;

			if (applyTimes)
			{
				FilterStartTime = filter.StartTime;
				FilterEndTime = filter.EndTime;
			}

			SelectedEventSource = filter.Source;

			FilterTypeItems.ForEach(x => x.IsChecked = filter.Types == TmEventTypes.None || filter.Types.HasFlag(x.Type));
			FilterCategoryItems.ForEach(x => x.IsChecked = filter.IsConformCategory(x.Category));
			FilterImportanceItems.ForEach(x => x.IsChecked = filter.Importances == TmEventImportances.None || filter.Importances.HasFlag(x.Importance));
			FilterClassItems.ForEach(x => x.IsChecked = filter.IsConformTmStatusClassId(x.Id));

			_channelRtuSelectionVm.SetSelection(filter.ChannelAndRtuCollection);

			if (applyAddr)
				FilterTmAddrList = string.Join(",", filter.TmAddrList.Select(addr => addr.ToString()));

			FilterExcludeFromReserve = filter.ExcludeFromReserve;

			// InvalidateRequerySuggested makes WPF re-evaluate the commands' CanExecute after this
			// bulk change.
			RefreshView();
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// When IsAllTheSameOfCheck returns true for a dimension, that dimension is left as the new
		/// filter created it. Otherwise the checked items are OR-ed into the flags or added to the
		/// lists. For example, checking only types A and B gives Types = A | B.
		/// </summary>
		private TmEventFilter ToFilter()
		{
			var filter = new TmEventFilter(FilterStartTime, FilterEndTime)
			{
				Source = SelectedEventSource,
			};

			if (!FilterTypeItem.IsAllTheSameOfCheck(FilterTypeItems))
				FilterTypeItems
					.Where(x => x.IsChecked)
					.ForEach(x => filter.Types |= x.Type);

			if (!FilterCategoryItem.IsAllTheSameOfCheck(FilterCategoryItems))
				FilterCategoryItems
					.Where(x => x.IsChecked)
					.ForEach(x => filter.Categories.Add(x.Category));

			if (!FilterImportanceItem.IsAllTheSameOfCheck(FilterImportanceItems))
				FilterImportanceItems
					.Where(x => x.IsChecked)
					.ForEach(x => filter.Importances |= x.Importance);

			if (!FilterClassItem.IsAllTheSameOfCheck(FilterClassItems))
				FilterClassItems
					.Where(x => x.IsChecked)
					.ForEach(x => filter.EnsureTmStatusClassIdList().Add(x.Id));

			// The channel/RTU selection is copied as the selector returns it, and WriteUi passes
			// it back through SetSelection.
			filter.ChannelAndRtuCollection = _channelRtuSelectionVm.GetSelection();

			// A null address text adds no addresses, and an empty piece such as the one after a
			// trailing comma fails to parse and is skipped.
			FilterTmAddrList?
				.Split(',')
				.ForEach(tmAddrString =>
				{
					if (TmAddr.TryParse(tmAddrString, out var tmAddr))
						filter.AddTmAddr(tmAddr);
				});

			filter.ExcludeFromReserve = FilterExcludeFromReserve;

			return filter;
		}

		public void SetFilterCurrentHour()
		{
			// Local time is used; at 14:37 the range becomes 14:00:00 to 14:59:59.
			var dt = DateTime.Now;
			FilterStartTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
			FilterEndTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 59, 59);
		}

		public void SetFilterPreviousHour()
		{
			var dt = DateTime.Now;
			// The hour is shifted after the value is built, so the day boundary is handled: at
			// 00:20 the range is 23:00:00 to 23:59:59 of the previous day.
			FilterStartTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0).AddHours(-1);
			FilterEndTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 59, 59).AddHours(-1);
		}

		public void SetFilterToday()
		{
			var dt = DateTime.Now;
			FilterStartTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
			FilterEndTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
		}

		public void SetFilterYesterday()
		{
			var dt = DateTime.Now;
			// AddDays crosses month boundaries, so on March 1 the range covers the last day of
			// February.
			FilterStartTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0).AddDays(-1);
			FilterEndTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59).AddDays(-1);
		}

		public void SelectAllTypes()
		{
			FilterTypeItems.ForEach(i => i.IsChecked = true);
		}

		public void UnselectAllTypes()
		{
			FilterTypeItems.ForEach(i => i.IsChecked = false);
		}

		public void SelectAllCategories()
		{
			FilterCategoryItems.ForEach(i => i.IsChecked = true);
		}

		public void UnselectAllCategories()
		{
			FilterCategoryItems.ForEach(i => i.IsChecked = false);
		}

		public void SelectAllImportances()
		{
			FilterImportanceItems.ForEach(i => i.IsChecked = true);
		}

		public void UnselectAllImportances()
		{
			FilterImportanceItems.ForEach(i => i.IsChecked = false);
		}

		public void SelectAllClasses()
		{
			FilterClassItems.ForEach(i => i.IsChecked = true);
		}

		public void UnselectAllClasses()
		{
			FilterClassItems.ForEach(i => i.IsChecked = false);
		}

		/// <summary>
		/// async void lets the shell call this as a UI action; nothing here catches an exception
		/// from UpdateAsync.
		/// </summary>
		public async void ApplyFilter()
		{
			if (_owner == null)
				return;

			var filter = ToFilter();
			await _owner.UpdateAsync(filter);
		}

		#region UI-операции с шаблонами фильтра

		public TemplateListVm TemplateListVm
		{
			get => _templateListVm;
			private set
			{
				if (Equals(_templateListVm, value))
					return;

				_templateListVm = value;
				OnPropertyChanged(() => TemplateListVm);
			}
		}
		private TemplateListVm _templateListVm;

		/// <summary>
		/// The template list is created and initialised on first opening and kept afterwards. Every
		/// opening refreshes it with Invalidate and then Activate; closing only hides it.
		/// </summary>
		public void ToggleTemplatesVisibility()
		{
			IsTemplatesVisible = !IsTemplatesVisible;

			if (IsTemplatesVisible)
			{
				if (TemplateListVm == null)
				{
					TemplateListVm = new TemplateListVm(this, _infr);
					TemplateListVm.Initialize();
					NotifyOfPropertyChange(() => TemplateListVm);
				}

				TemplateListVm.Invalidate();
				TemplateListVm.Activate();
			}

			NotifyOfPropertyChange(() => IsTemplatesVisible);
		}

		public void ToggleAddTemplateDialog()
		{
			IsAddTemplateDialogVisible = !IsAddTemplateDialogVisible;

			if (IsAddTemplateDialogVisible)
				_view?.SetFocusToNewTemplateNameTextBox();
		}

		/// <summary>
		/// Blank or whitespace names are ignored. After saving, the name is cleared and the dialog
		/// closed. The list is refreshed only if it has already been created, and activated only
		/// while it is visible.
		/// </summary>
		public async void AddTemplate()
		{
			if (string.IsNullOrWhiteSpace(NewTemplateName))
				return;

			var filter = ToFilter();
			if (filter == null)
				return;

			_infr.DbService.AddArchiveEventsFilterTemplate(filter, NewTemplateName);

			NewTemplateName = string.Empty;
			IsAddTemplateDialogVisible = false;

			if (TemplateListVm == null)
				return;

			TemplateListVm.Invalidate();

			if (!IsTemplatesVisible)
				return;

			TemplateListVm.Activate();
		}

		/// <summary>
		/// Overwrites the stored filter of templateId with the panel's current state, times
		/// included.
		/// </summary>
		public void UpdateTemplate(Guid templateId)
		{
			var filter = ToFilter();
			if (filter == null)
				return;

			_infr.DbService.UpdateArchiveEventsFilterTemplate(templateId, filter);
		}

		/// <summary>
		/// The current period is kept and the address list is replaced by the template's.
		/// </summary>
		public void ApplyTemplate(Template template)
		{
			if (template == null)
				return;

			var filter = template.ToFilter();
			if (filter == null)
				return;

			WriteUi(filter, applyTimes: false, applyAddr: true);
		}

		/// <summary>
		/// The caller decides whether the typed address list survives; a dto that
		/// DbService.DtoToEventFilter cannot turn into a filter leaves the panel unchanged.
		/// </summary>
		public void ApplyTemplate(DbNamedItemDto dto, bool applyAddr)
		{
			if (dto == null)
				return;

			if (DbService.DtoToEventFilter(dto) is not {} filter)
				return;

			WriteUi(filter, applyTimes: false, applyAddr);
		}
		#endregion
		#endregion

		#region Финализация

		/// <summary>
		/// The child view models are disposed before the base release; TemplateListVm may still be
		/// null if the template list was never opened.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			_channelRtuSelectionVm?.FinalDispose();
			TemplateListVm?.FinalDispose();
			base.ReleaseManagedResources();
		}
		#endregion
	}
}

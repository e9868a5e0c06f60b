/*
 * Holds one event monitor from a TmEventBrokerDto.Monitor as editable state for the events
 * configurator, and turns it back into a DTO through ToDto. The constructor loads every value with
 * IsNotifying switched off, then wires commands and turns notification on, so loading does not
 * trigger the side effects of the UseSound setter. Filter state lives in checkbox item
 * collections, two id lists picked through dialogs, a channel/RTU selection model and
 * comma-separated address text. Most commands are the owner document's own commands, and UseSound
 * marks the owner modified.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Events.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;
using Tin.Core;
using Telerik.Windows.Data;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Belbeno.Oik.Tm;
using static AppBaseNs.DataServices.TmEventBrokerDto;
using System.ComponentModel;



namespace Belbeno.Oik.Modules.Events.Documents.Configurator
{
	public class Monitor : ModelBase
	{
		/// <summary>
		/// Owning document: supplies Infr for lookups, the shared monitor commands, and the
		/// IsModified flag that UseSound sets.
		/// </summary>
		private readonly EventsConfiguratorDocumentViewModel _owner;
		#region .	Public  .
		private TmEventSource _selectedEventSource;
		private char _toggleUseSoundCommandGlyph;
		
		// Данные
		private string _id;
		private string _name;
		private bool _deleteBan;
		private bool _useSound;
		private bool _useFilter;
		private string _filterTmAddrList;
		private bool _filterExcludeFromReserve;
		private bool _hasPlacardTypeFilter;
		private bool _hasTmStatusClassFilter;
		#endregion

		#region .   Property    .

		/// <summary>
		/// Raises change notifications for the three visibility properties as well, because each of
		/// them is computed from this value.
		/// </summary>
		public TmEventSource SelectedEventSource { get => _selectedEventSource; set { if (_selectedEventSource == value) return; _selectedEventSource = value; OnPropertyChanged(nameof(IsFilterTypeVisible)); OnPropertyChanged(nameof(IsFilterCategoryVisible)); OnPropertyChanged(nameof(IsFilterTmVisible)); OnPropertyChanged(nameof(SelectedEventSource)); } }
		/// <summary>
		/// Type filter applies to the Tm and Action sources; for example, with Log selected all
		/// three visibility checks except the category one are false.
		/// </summary>
		public bool IsFilterTypeVisible => SelectedEventSource == TmEventSource.Tm || SelectedEventSource == TmEventSource.Action;
		public bool IsFilterCategoryVisible => SelectedEventSource == TmEventSource.Tm || SelectedEventSource == TmEventSource.Log;
		public bool IsFilterTmVisible => SelectedEventSource == TmEventSource.Tm || SelectedEventSource == TmEventSource.Action;

		public ICommand RemoveCommand { get; }
		public ICommand ShowPlacardTypesCommand { get; }
		public ICommand ShowTmStatusClassesCommand { get; }
		public ICommand SelectForSoundCommand { get; }
		public ICommand ToggleUseSoundCommand { get; }
		public ICommand SelectAllTypesCommand { get; }
		public ICommand UnselectAllTypesCommand { get; }
		public ICommand SelectAllCategoriesCommand { get; }
		public ICommand UnselectAllCategoriesCommand { get; }
		public ICommand SelectAllImportancesCommand { get; }
		public ICommand UnselectAllImportancesCommand { get; }
		public ICommand SelectAllAckTypesCommand { get; }
		public ICommand UnselectAllAckTypesCommand { get; }

		public char ToggleUseSoundCommandGlyph { get => _toggleUseSoundCommandGlyph; set { if (_toggleUseSoundCommandGlyph == value) return; SetPropertyValue(ref _toggleUseSoundCommandGlyph, value); OnPropertyChanged(nameof(ToggleUseSoundCommandGlyph)); } }
		 
		// Данные
		[Display(Name = "№")]
		public string Id { get => _id; set { if (string.Equals(_id, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _id, value); OnPropertyChanged(nameof(Id)); } }

		[Display(Name = "Наименование")]
		public string Name { get => _name; set { if (string.Equals(_name, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _name, value); OnPropertyChanged(nameof(Name)); } }

		[Display(Name = "Запрет удаления")]
		public bool DeleteBan { get => _deleteBan; set { if (_deleteBan == value) return; SetPropertyValue(ref _deleteBan, value); OnPropertyChanged(nameof(DeleteBan)); } }

		[Display(Name = "Звуковое сопровождение")]
		public bool UseSound 
		{ 
			get => _useSound; 
			set
			{
				if (_useSound == value) 
					return;
				_useSound = value;
				// While IsNotifying is off, only the field is stored. The glyph, the owner's
				// IsModified flag, the notification and the sound selection are all skipped. The
				// constructor relies on this and sets the glyph itself afterwards.
				if (!IsNotifying)
					return;
				Proceed();
				_owner.IsModified = true;
				NotifyOfPropertyChange(nameof(UseSound));
				// Turning sound on runs the owner's selection command with this monitor; turning
				// it off does not.
				if(value)
					SelectForSoundCommand?.Execute(this);
			}
		}

		[Display(Name = "Входной фильтр")]
		public bool UseFilter { get => _useFilter; set { if (_useFilter == value) return; SetPropertyValue(ref _useFilter, value); OnPropertyChanged(nameof(UseFilter)); } }
		public ChannelRtuSelectionLightViewModel ChannelRtuSelection { get; }
		public string FilterTmAddrList { get => _filterTmAddrList; set { if (string.Equals(_filterTmAddrList, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _filterTmAddrList, value); OnPropertyChanged(nameof(FilterTmAddrList)); } }
		
		public bool FilterExcludeFromReserve { get => _filterExcludeFromReserve; set { if (_filterExcludeFromReserve == value) return; SetPropertyValue(ref _filterExcludeFromReserve, value); OnPropertyChanged(nameof(FilterExcludeFromReserve)); } }
		public string PlacardTypeFilterText { get => _placardTypeFilterText; private set { if (string.Equals(_placardTypeFilterText, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _placardTypeFilterText, value); OnPropertyChanged(nameof(PlacardTypeFilterText)); } }
		public string PlacardTypeFilterTooltip { get => _placardTypeFilterTooltip; private set { if (string.Equals(_placardTypeFilterTooltip, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _placardTypeFilterTooltip, value); OnPropertyChanged(nameof(PlacardTypeFilterTooltip)); } }
		public bool HasPlacardTypeFilter { get => _hasPlacardTypeFilter; private set { if (_hasPlacardTypeFilter == value) return; SetPropertyValue(ref _hasPlacardTypeFilter, value); OnPropertyChanged(nameof(HasPlacardTypeFilter)); } }
		public string TmStatusClassFilterText { get => _tmStatusClassFilterText; private set { if (string.Equals(_tmStatusClassFilterText, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _tmStatusClassFilterText, value); OnPropertyChanged(nameof(TmStatusClassFilterText)); } }
		public string TmStatusClassFilterTooltip { get => _tmStatusClassFilterTooltip; private set { if (string.Equals(_tmStatusClassFilterTooltip, value, StringComparison.Ordinal)) return; SetPropertyValue(ref _tmStatusClassFilterTooltip, value); OnPropertyChanged(nameof(TmStatusClassFilterTooltip)); } }
		public bool HasTmStatusClassFilter { get => _hasTmStatusClassFilter; private set { if (_hasTmStatusClassFilter == value) return; SetPropertyValue(ref _hasTmStatusClassFilter, value); OnPropertyChanged(nameof(HasTmStatusClassFilter)); } }
		
		/// <summary>
		/// Each monitor gets its own item collections, so checking an item in one monitor leaves
		/// the others alone.
		/// </summary>
		public EnumDataSource EventSources { get; } = new EnumDataSource { EnumType = typeof(TmEventSource) };
		public IObservableCollection<FilterTypeItem> FilterTypeItems { get; } = FilterTypeItem.CreateCollection();
		public IObservableCollection<FilterCategoryItem> FilterCategoryItems { get; } = FilterCategoryItem.CreateCollection();
		public IObservableCollection<FilterImportanceItem> FilterImportanceItems { get; } = FilterImportanceItem.CreateCollection();
		public IObservableCollection<AckTypeItem> AckTypeItems { get; } = AckTypeItem.CreateCollection();

		#endregion

		#region . Слежения фильтра .

		/// <summary>
		/// Ids chosen in the dialogs; replaced as a whole by SetPlacardTypeIds and
		/// SetTmStatusClassIds rather than edited in place.
		/// </summary>
		private List<int> _placardTypeIds = new List<int>();
		private List<int> _tmStatusClassIds = new List<int>();
		/// <summary>
		/// Initial display text stays as the "not set" form until the first Set...Ids call
		/// overwrites it.
		/// </summary>
		private string _placardTypeFilterText = EventFilterSelectionHelper.NotSetText("Типы плакатов");
		private string _placardTypeFilterTooltip = EventFilterSelectionHelper.NotSetText("Типы плакатов");
		private string _tmStatusClassFilterText = EventFilterSelectionHelper.NotSetText("Классы ТС событий");
		private string _tmStatusClassFilterTooltip = EventFilterSelectionHelper.NotSetText("Классы ТС событий");


		#endregion

		public Monitor(EventsConfiguratorDocumentViewModel owner, TmEventBrokerDto.Monitor dto)
		{
			// Suppresses the setter side effects described on UseSound until the DTO is fully
			// loaded; restored as the last step below.
			IsNotifying = false;
			_owner = owner;

			ShowPlacardTypesCommand = new RelayCommand(p => ShowPlacardTypeSelectionDialog());
			ShowTmStatusClassesCommand = new RelayCommand(p => ShowTmStatusClassSelectionDialog());

		
			ChannelRtuSelection = new ChannelRtuSelectionLightViewModel(_owner.Infr);
			// Created before the filter is read so that SetSelection below has a model to apply
			// the stored channel/RTU pairs to.
			ChannelRtuSelection.StartInitialization();

			Id = dto.Id;
			Name = dto.Name;
			DeleteBan = dto.DeleteBan;
			UseSound = dto.UseSound;
			UseFilter = dto.UseFilter;
			// Acknowledgement flags are loaded whether or not the DTO has a filter.
			AckTypeItems.ForEach(x => x.IsNeedAckChecked = dto.NeedAckTypes.HasFlag(x.Type));
			// With no filter, the filter items keep the states CreateCollection gave them, and the
			// placard and TS class lists keep their empty "not set" state.
			if (dto.Filter != null)
			{
				SelectedEventSource = dto.Filter.Source;
				// A stored Types of None is read as every type checked. This matches ToFilter,
				// which leaves Types unset when the items are uniform. Importances below use the
				// same rule.
				FilterTypeItems.ForEach(x => x.IsChecked = dto.Filter.Types == TmEventTypes.None || dto.Filter.Types.HasFlag(x.Type));
				FilterCategoryItems.ForEach(x => x.IsChecked = dto.Filter.IsConformCategory(x.Category));
				FilterImportanceItems.ForEach(x => x.IsChecked = dto.Filter.Importances == TmEventImportances.None || dto.Filter.Importances.HasFlag(x.Importance));
				SetTmStatusClassIds(dto.Filter.TmStatusClassIdList);
				ChannelRtuSelection.SetSelection(dto.Filter.ChannelAndRtuCollection);
				// Addresses become comma-joined text, the same separator ToFilter splits on when
				// writing back.
				FilterTmAddrList = string.Join(",", dto.Filter.TmAddrList.Select(addr => addr.ToString()));
				FilterExcludeFromReserve = dto.Filter.ExcludeFromReserve;
				SetPlacardTypeIds(dto.Filter.PlacardTypeIds);
			}



			// Commands are assigned after loading, so SelectForSoundCommand is still null during
			// the loading steps above.
			RemoveCommand = owner.MonitorRemoveCommand;
			SelectForSoundCommand = owner.MonitorSelectForSoundCommand;
			ToggleUseSoundCommand = owner.MonitorToggleUseSoundCommand;
			SelectAllTypesCommand = owner.MonitorSelectAllTypesCommand;
			UnselectAllTypesCommand = owner.MonitorUnselectAllTypesCommand;
			SelectAllCategoriesCommand = owner.MonitorSelectAllCategoriesCommand;
			UnselectAllCategoriesCommand = owner.MonitorUnselectAllCategoriesCommand;
			SelectAllImportancesCommand = owner.MonitorSelectAllImportancesCommand;
			UnselectAllImportancesCommand = owner.MonitorUnselectAllImportancesCommand;
			SelectAllAckTypesCommand = owner.MonitorSelectAllAckTypesCommand;
			UnselectAllAckTypesCommand = owner.MonitorUnselectAllAckTypesCommand;

			// Sets the sound glyph once, because UseSound skipped it while notification was off.
			Proceed();
			IsNotifying = true;
		}

		private void Proceed()
		{
			// Chooses one of two glyph characters for the sound toggle button, depending on
			// UseSound.
			ToggleUseSoundCommandGlyph = UseSound ? '\uE305' : '\uE304';
		}


		public TmEventBrokerDto.Monitor ToDto()
		{
			// NeedAckTypes starts at None and collects the checked items. For example, with two of
			// them checked the result is their two flags OR-ed together.
			var dto = new TmEventBrokerDto.Monitor
			{
				Id = Id,
				Name = Name,
				DeleteBan = DeleteBan,
				UseSound = UseSound,
				UseFilter = UseFilter,
				NeedAckTypes = TmEventTypes.None
			};
			AckTypeItems.Where(x => x.IsNeedAckChecked).ForEach(x => dto.NeedAckTypes |= x.Type);

			// With the input filter off, no filter is written, although the edited filter values
			// stay on this object.
			if (UseFilter)
				dto.Filter = ToFilter();

			return dto;
		}

		private void ResetControlsToDefaults()
		{
			SelectedEventSource = TmEventSource.Tm;
			FilterTypeItems.ForEach(x => x.IsChecked = true);
			FilterCategoryItems.ForEach(x => x.IsChecked = true);
			FilterImportanceItems.ForEach(x => x.IsChecked = true);
			AckTypeItems.ForEach(x => x.IsNeedAckChecked = true);
			SetPlacardTypeIds(null);
			SetTmStatusClassIds(null);
		}

		private async void ShowPlacardTypeSelectionDialog()
		{
			// The dialog opens with the current ids preselected. A null result leaves the current
			// selection and texts unchanged.
			var resultIds = await EventFilterSelectionHelper.SelectIdsAsync(
				_owner,
				EventFilterSelectionHelper.GetPlacardTypeValues(_owner.Infr),
				_placardTypeIds,
				"Типы плакатов",
				"Фильтр применится только для действий с плакатами, остальные действия попадут в монитор",
				"Справочник типов плакатов пуст");

			// A result that is not null, even an empty one, replaces the selection.
			if (resultIds == null)
				return;

			SetPlacardTypeIds(resultIds);
		}

		private async void ShowTmStatusClassSelectionDialog()
		{
			// Same flow as the placard dialog. Null is passed as the last argument, where the
			// placard dialog passes an empty-list message.
			var resultIds = await EventFilterSelectionHelper.SelectIdsAsync(
				_owner,
				EventFilterSelectionHelper.GetTmStatusClassValues(_owner.Infr),
				_tmStatusClassIds,
				"Классы ТС событий",
				"Фильтр применится только к событиям ТС, действия пользователей по классам не фильтруются",
				null);

			if (resultIds == null)
				return;

			SetTmStatusClassIds(resultIds);
		}

		private void SetPlacardTypeIds(IEnumerable<int> ids)
		{
			// The ids are copied into a new list, so later changes to the caller's sequence do not
			// affect this monitor. Null becomes an empty list, which means no placard type filter.
			_placardTypeIds = ids?.ToList() ?? new List<int>();
			HasPlacardTypeFilter = _placardTypeIds.Count > 0;

			// Text and tooltip are rebuilt from the current lookup values, so they are recomputed
			// on every call, including the call made during loading.
			var placardTypeValues = EventFilterSelectionHelper.GetPlacardTypeValues(_owner.Infr);
			PlacardTypeFilterText = EventFilterSelectionHelper.GetText(placardTypeValues, _placardTypeIds, "Типы плакатов");
			PlacardTypeFilterTooltip = EventFilterSelectionHelper.GetTooltip(placardTypeValues, _placardTypeIds, "Типы плакатов");
		}

		private void SetTmStatusClassIds(IEnumerable<int> ids)
		{
			// Same rules as SetPlacardTypeIds: the ids are copied, null is turned into an empty
			// list, and a non-empty list sets HasTmStatusClassFilter.
			_tmStatusClassIds = ids?.ToList() ?? new List<int>();
			HasTmStatusClassFilter = _tmStatusClassIds.Count > 0;

			var tmStatusClassValues = EventFilterSelectionHelper.GetTmStatusClassValues(_owner.Infr);
			TmStatusClassFilterText = EventFilterSelectionHelper.GetText(tmStatusClassValues, _tmStatusClassIds, "Классы ТС событий");
			TmStatusClassFilterTooltip = EventFilterSelectionHelper.GetTooltip(tmStatusClassValues, _tmStatusClassIds, "Классы ТС событий");
		}

		private TmEventFilter ToFilter()
		{
			var eventsFilter = new TmEventFilter { Source = SelectedEventSource };
			
			// When the helper reports all items in the same state, Types is left at its initial
			// value. The constructor reads None back as every type checked.
			if (!FilterTypeItem.IsAllTheSameOfCheck(FilterTypeItems))
				FilterTypeItems.Where(x => x.IsChecked).ForEach(x => eventsFilter.Types |= x.Type); 

			// Categories follow the same rule, except that checked categories are added to a
			// collection instead of OR-ed as flags.
			if (!FilterCategoryItem.IsAllTheSameOfCheck(FilterCategoryItems))
				FilterCategoryItems.Where(x => x.IsChecked).ForEach(x => eventsFilter.Categories.Add(x.Category)); 
			
			if (!FilterImportanceItem.IsAllTheSameOfCheck(FilterImportanceItems))
				FilterImportanceItems.Where(x => x.IsChecked).ForEach(x => eventsFilter.Importances |= x.Importance); 

			// Copies the chosen TS class ids into the filter's list, obtained through
			// EnsureTmStatusClassIdList. With an empty selection nothing is added.
			eventsFilter.EnsureTmStatusClassIdList().AddRange(_tmStatusClassIds);
			eventsFilter.ChannelAndRtuCollection = ChannelRtuSelection.GetSelection();
			// Each comma-separated piece goes through TmAddr.TryParse, and pieces it rejects are
			// dropped without error. Null text adds no addresses.
			FilterTmAddrList?.Split(',').ForEach(tmAddrString =>
			{
				if (TmAddr.TryParse(tmAddrString, out var tmAddr))
					eventsFilter.AddTmAddr(tmAddr);
			});
			eventsFilter.ExcludeFromReserve = FilterExcludeFromReserve;
			// Placard type ids are copied the same way, and an empty selection adds nothing.
			eventsFilter.PlacardTypeIds.AddRange(_placardTypeIds);

			return eventsFilter;
		}

		public void SetNeedAckTypes(TmEventTypes types)
		{
			// Each acknowledgement item is checked exactly when its flag is set in types, so
			// passing None clears them all.
			AckTypeItems.ForEach(x => x.IsNeedAckChecked = types.HasFlag(x.Type));
		}

		#region .   Команды    .



		/// <summary>
		/// Types, categories, importances and ack types each have a select-all method that sets
		/// every item in its collection. Item states are changed only inside each item object.
		/// </summary>
		public void SelectAllTypes()
		{
			FilterTypeItems.ForEach(i => i.IsChecked = true);
		}



		public void SelectAllCategories()
		{
			FilterCategoryItems.ForEach(i => i.IsChecked = true);
		}

		public void UnselectAllCategories()
		{
			FilterCategoryItems.ForEach(i => i.IsChecked = false);
		}

		public void UnselectAllTypes()
		{
			FilterTypeItems.ForEach(i => i.IsChecked = false);
		}




		/// <summary>
		/// Uses IsNeedAckChecked, the acknowledgement field, rather than IsChecked.
		/// </summary>
		public void SelectAllAckTypes()
		{
			AckTypeItems.ForEach(i => i.IsNeedAckChecked = true);
		}



		/// <summary>
		/// Clears every ack type. ToDto then writes NeedAckTypes as None.
		/// </summary>
		public void UnselectAllAckTypes()
		{
			AckTypeItems.ForEach(i => i.IsNeedAckChecked = false);
		}


		public void SelectAllImportances()
		{
			FilterImportanceItems.ForEach(i => i.IsChecked = true);
		}


		/// <summary>
		/// Clears every importance item. ToFilter's uniform-state rule then applies, so Importances
		/// is left unset.
		/// </summary>
		public void UnselectAllImportances()
		{
			FilterImportanceItems.ForEach(i => i.IsChecked = false);
		}

		#endregion

	}
}

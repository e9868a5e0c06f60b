/*
 * A view model for one event set in the events configurator. The constructor copies a
 * TmEventHubDto.Set into bindable properties and filter check-item collections while notifications
 * are off, and ToDto reads them back into a new DTO. WriteUiForFilter spreads a TmEventFilter
 * across the type, importance and class items, the channel/RTU selection and a comma-separated
 * address string, and ToFilter rebuilds a filter from them. The remove and sound commands come
 * from the owner, and UseSound drives ToggleUseSoundCommandGlyph through Proceed.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace Belbeno.Oik.Modules.Events.Documents.Configurator
{
public class EventSet : ModelBase
{
	/// <summary>
	/// Supplies the infrastructure for the class items and the channel/RTU selection, and the three
	/// commands.
	/// </summary>
	readonly EventsConfiguratorVm _owner;

	public ICommand RemoveCommand { get; }
	public ICommand SelectForSoundCommand { get; }
	public ICommand ToggleUseSoundCommand { get; }

	char _toggleUseSoundCommandGlyph;

	public char ToggleUseSoundCommandGlyph
	{
		get { return _toggleUseSoundCommandGlyph; }
		set
		{
			if (_toggleUseSoundCommandGlyph == value) return;
			SetPropertyValue(ref _toggleUseSoundCommandGlyph, value, nameof(ToggleUseSoundCommandGlyph));
			NotifyOfPropertyChange(nameof(ToggleUseSoundCommandGlyph));
		}
	}

	[Display(Name = "№")]
	public string Id
	{
		get { return _id; }
		set
		{
			if (string.Equals(_id, value, System.StringComparison.Ordinal)) return;
			SetPropertyValue(ref _id, value, nameof(Id));
			NotifyOfPropertyChange(nameof(Id));
		}
	}
	string _id;

	[Display(Name = "Наименование")]
	public string Name
	{
		get { return _name; }
		set
		{
			if (string.Equals(_name, value, System.StringComparison.Ordinal)) return;
			SetPropertyValue(ref _name, value, nameof(Name));
			NotifyOfPropertyChange(nameof(Name));
		}
	}
	string _name;

	[Display(Name = "Запрет удаления")]
	public bool DeleteBan
	{
		get { return _deleteBan; }
		set
		{
			if (_deleteBan == value) return;
			SetPropertyValue(ref _deleteBan, value, nameof(DeleteBan));
			NotifyOfPropertyChange(nameof(DeleteBan));
		}
	}
	bool _deleteBan;

	[Display(Name = "Авто-квитирование")]
	public bool AutoAck
	{
		get { return _autoAck; }
		set
		{
			if (_autoAck == value) return;
			SetPropertyValue(ref _autoAck, value, nameof(AutoAck));
			NotifyOfPropertyChange(nameof(AutoAck));
		}
	}
	bool _autoAck;

	[Display(Name = "Звуковое сопровождение")]
	public bool UseSound
	{
		get { return _useSound; }
		set
		{
			// The field is set directly, so Proceed updates the glyph before the notification
			// check and the glyph stays in step even while notifications are off.
			if (_useSound == value) return;

			_useSound = value;

			Proceed();

			// While IsNotifying is false, as in the constructor, no change is raised and the
			// select-for-sound command is not run.
			if (!IsNotifying) return;

			NotifyOfPropertyChange(nameof(UseSound));

			// Only switching sound on runs the owner's select-for-sound command, passing this set.
			if (value) SelectForSoundCommand?.Execute(this);
		}
	}
	bool _useSound;

	[Display(Name = "Входной фильтр")]
	public bool UseFilter
	{
		get { return _useFilter; }
		set
		{
			if (_useFilter == value) return;
			SetPropertyValue(ref _useFilter, value, nameof(UseFilter));
			NotifyOfPropertyChange(nameof(UseFilter));
		}
	}
	bool _useFilter;

	public IObservableCollection<FilterTypeItem> FilterTypeItems { get; } = FilterTypeItem.CreateCollection();
	public IObservableCollection<FilterImportanceItem> FilterImportanceItems { get; } = FilterImportanceItem.CreateCollection();
	public IObservableCollection<FilterClassItem> FilterClassItems { get; }

	public ChannelRtuSelectionVmLight ChannelRtuSelectionVm { get; }

	public string FilterTmAddrList
	{
		get { return _filterTmAddrList; }
		set
		{
			if (string.Equals(_filterTmAddrList, value, System.StringComparison.Ordinal)) return;
			SetPropertyValue(ref _filterTmAddrList, value, nameof(FilterTmAddrList));
			NotifyOfPropertyChange(nameof(FilterTmAddrList));
		}
	}
	string _filterTmAddrList;

	#region ctor

	public EventSet(EventsConfiguratorVm owner, TmEventHubDto.Set dto)
	{
		IsNotifying = false;

		_owner = owner;

		FilterClassItems = FilterClassItem.CreateCollection(_owner.Infr);
		ChannelRtuSelectionVm = new ChannelRtuSelectionVmLight(_owner.Infr);

		ChannelRtuSelectionVm.StartInitialization();

		Id = dto.Id;
		Name = dto.Name;
		DeleteBan = dto.DeleteBan;
		AutoAck = dto.AutoAck;
		UseSound = dto.UseSound;
		UseFilter = dto.UseFilter;

		// Runs whatever UseFilter is; a null filter leaves the check items as their collections
		// created them.
		WriteUiForFilter(dto.Filter);

		RemoveCommand = owner.EventSetRemoveCommand;
		SelectForSoundCommand = owner.EventSetSelectForSoundCommand;
		ToggleUseSoundCommand = owner.EventSetToggleUseSoundCommand;

		// Needed because the UseSound setter returns early when dto.UseSound is false, so the
		// glyph would otherwise never be set for that case.
		Proceed();

		IsNotifying = true;
	}

	#endregion

	void Proceed()
	{
		ToggleUseSoundCommandGlyph = UseSound ? '\uE305' : '\uE304';
	}

	public TmEventHubDto.Set ToDto()
	{
		var dto = new TmEventHubDto.Set
		{
			Id = Id,
			Name = Name,
			DeleteBan = DeleteBan,
			AutoAck = AutoAck,
			UseSound = UseSound,
			UseFilter = UseFilter,
		};

		// With UseFilter off, dto.Filter is not assigned, even though the check items keep their
		// state.
		if (UseFilter)
			dto.Filter = ToFilter();

		return dto;
	}

	#region sub

	/// <summary>
	/// Checks every type and importance item but leaves the class items and channel selection as
	/// they are.
	/// </summary>
	void ResetControlsToDefaults()
	{
		FilterTypeItems.ForEach(x => x.IsChecked = true);
		FilterImportanceItems.ForEach(x => x.IsChecked = true);
	}

	void WriteUiForFilter(TmEventFilter filter)
	{
		if (filter == null) return;

		// A None mask means no restriction, so every item is checked; otherwise an item is checked
		// only if its flag is in the mask.
		FilterTypeItems.ForEach(x => x.IsChecked = filter.Types == TmEventTypes.None || filter.Types.HasFlag(x.Type));
		FilterImportanceItems.ForEach(x => x.IsChecked = filter.Importances == TmEventImportances.None || filter.Importances.HasFlag(x.Importance));
		FilterClassItems.ForEach(x => x.IsChecked = filter.IsConformTmStatusClassId(x.Id));
		ChannelRtuSelectionVm.SetSelection(filter.ChannelAndRtuCollection);
		// Two addresses come out as "a,b", the form that ToFilter splits again.
		FilterTmAddrList = string.Join(",", filter.TmAddrList.Select(addr => addr.ToString()));
	}

	TmEventFilter ToFilter()
	{
		var eventsFilter = new TmEventFilter();

		// When IsAllTheSameOfCheck is true for the type items, no type flags are ORed in, so the
		// mask stays as TmEventFilter's constructor left it.
		if (!FilterTypeItem.IsAllTheSameOfCheck(FilterTypeItems))
		{
			FilterTypeItems
				.Where(x => x.IsChecked)
				.ForEach(x =>
				{
					eventsFilter.Types |= x.Type;
				});
		}

		if (!FilterImportanceItem.IsAllTheSameOfCheck(FilterImportanceItems))
		{
			FilterImportanceItems
				.Where(x => x.IsChecked)
				.ForEach(x =>
				{
					eventsFilter.Importances |= x.Importance;
				});
		}

		if (!FilterClassItem.IsAllTheSameOfCheck(FilterClassItems))
		{
			FilterClassItems
				.Where(x => x.IsChecked)
				.ForEach(x =>
				{
					eventsFilter.EnsureTmStatusClassIdList().Add(x.Id);
				});
		}

		eventsFilter.ChannelAndRtuCollection = ChannelRtuSelectionVm.GetSelection();

		// Null text adds no addresses, and any piece that TmAddr.TryParse rejects is skipped
		// without an error, so "1,x" keeps only the first entry if it parses.
		FilterTmAddrList?.Split(',')
			.ForEach(tmAddrString =>
			{
				if (TmAddr.TryParse(tmAddrString, out var addr))
					eventsFilter.AddTmAddr(addr);
			});

		return eventsFilter;
	}

	#endregion

	#region Blok

	/// <summary>
	/// These pairs check or uncheck every item of one filter group at once.
	/// </summary>
	public void SelectAllTypes() { FilterTypeItems.ForEach(i => i.IsChecked = true); }
	public void UnselectAllTypes() { FilterTypeItems.ForEach(i => i.IsChecked = false); }

	public void SelectAllImportances() { FilterImportanceItems.ForEach(i => i.IsChecked = true); }
	public void UnselectAllImportances() { FilterImportanceItems.ForEach(i => i.IsChecked = false); }

	public void SelectAllClasses() { FilterClassItems.ForEach(i => i.IsChecked = true); }
	public void UnselectAllClasses() { FilterClassItems.ForEach(i => i.IsChecked = false); }

	#endregion
}
}

/*
 * Manages saved interface profiles in a right-hand side panel. Each activation reloads every
 * profile from the database service into Items and sets Infr.InEditUiProfiles; deactivation clears
 * that flag, saves pending edits, then empties the list. A new profile is the current environment
 * serialized to XML and inserted as a row, and applying a profile loads its XML back through the
 * infrastructure. Each Item holds its profile fields, counts parsed from its XML and the manager's
 * shared commands, and flags edits through IUiProfilesItemOwner. Save writes every item's editable
 * fields and the after-login policy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Telerik.Windows.Data;
using Tin.Core;
using Tin.Core.Commands;
using TmLoadOptions = System.Xml.Linq.LoadOptions;
// ReSharper disable TemplateIsNotCompileTimeConstantProblem
#pragma warning disable IDE0060 // Remove unused parameter

namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager;

[SideDocument(FactoryId = "UiProfilesManager", DocumentType = typeof(IUiProfilesManagerDocument), FactoryName = "Настройка профилей интерфейса", StaysOpen = true,
				Sides = Sides.Right)]
[Export(typeof(IUiProfilesManagerDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UiProfilesManagerDocumentViewModel : Document, IUiProfilesManagerDocument, IUiProfilesItemOwner
{
	[ImportingConstructor]
	public UiProfilesManagerDocumentViewModel(IInfrastructure infr)
	{
		Infr = infr;
		DisplayName = "Настройка профилей";
		// The policy is a local copy of the stored user setting; changes made through
		// AfterLoginPolicy reach user settings only when Save runs.
		_afterLoginPolicy = infr.DataContext.GetUserSettings().AfterLoginPolicy;

		ToggleAddDialogCommand = new RelayCommand(_ => ToggleAddDialog());

		AddItemCommand = new RelayCommand(p =>
		{
			// Checks run in order and each one shows an error toast and stops: an empty name, a
			// name TestDbInsertUiProfile rejects, then an environment with no widgets. No row is
			// inserted unless all three pass.
			if (string.IsNullOrEmpty(_newName))
			{
				Infr.ToastService.ShowError(this, "Требуется указать наименование", true);
				return;
			}

			if (!Infr.DbService.TestDbInsertUiProfile(_newName))
			{
				Infr.ToastService.ShowError(this, "Профиль с таким наименованием уже существует", true);
				return;
			}

			var sb = new StringBuilder();
			using (var serializer = new EnvironmentSerializer())
			{
				// System documents are left out of the snapshot, and GotWidgets is read after
				// serializing to require at least one widget.
				serializer.IgnoreSystemDocuments = true;
				serializer.SerializeToString(sb, "environment", null);
				if (!serializer.GotWidgets)
				{
					Infr.ToastService.ShowError(this, "Для сохранения профиля добавьте хотя бы один виджет на панели", true);
					return;
				}
			}

			var xml1 = sb.ToString();
			var dto = new UiProfileDto() { Name = _newName, IsDefault = false, Xml1 = xml1 };
			Infr.DbService.DbInsertUiProfile(dto);

			var item = new Item(this, dto);
			Items.Add(item);
			CurrentItem = item;

			NewName = string.Empty;
			IsAddDialogVisible = false;
		});

		ItemRemoveCommand = RelayCommand.Create<Item>(async item =>
		{
			// After confirmation the row is deleted and removed from the list, then Save writes
			// the remaining items and the policy and clears IsModified.
			if (!await GetRelevantModalService().ConfirmAsync($"Подтвердите удаление профиля \"{item.Name}\"", "Удалить профиль"))
				return;

			Infr.DbService.DbDeleteUiProfile(item.Id);
			Items.Remove(item);
			Save();

			CurrentItem = CurrentItem ?? Items.FirstOrDefault();
		});
		ItemRenameCommand = RelayCommand.Create<Item>(async item =>
		{
			string name = string.Empty;
			// The callback stores the entered text; a false result leaves the name unchanged.
			// Setting Name flags the manager modified before Save writes it.
			var result = await GetRelevantModalService().TryPromptAsync(result => name = result, "Укажите новое наименование профиля",
						"Переименовать профиль", item.Name);
			if (!result)
				return;
			item.Name = name;
			Save();
		});
		ItemApplyCommand = RelayCommand.Create<Item>(async item =>
		{
			if (!await GetRelevantModalService().ConfirmAsync($"Подтвердите применение профиля \"{item.Name}\"", "Применить профиль"))
				return;
			// Applying only loads the profile's XML into the environment; it does not change which
			// profile is the login default.
			await Infr.LoadEnvironmentCoreAsync(item.Xml1, true, true, false);
		});
		SaveCommand = new RelayCommand(p => Save());

		GoBarsManagerCommand = new RelayCommand(p =>
		{
			Infr.Shell.ShowDocument(VarKeys.BarsManager);
		});

		ItemSelectForLoginCommand = RelayCommand.Create<Item>(item =>
		{
			// Each item's flag is set to whether it is the chosen item, so only that one stays
			// default; IsModified is set even when no flag changed.
			Items.ForEach(it => it.IsDefault = it == item);
			IsModified = true;
		});

		ImportEnvironmentFromFileCommand = new RelayCommand(_ => { Infr.ImportEnvironmentFromFile(); });

		ExportEnvironmentToFileCommand = new RelayCommand(_ => { Infr.ExportEnvironmentToFile(); });
	}

	private IUiProfilesManagerDocumentView? _view;

	public IInfrastructure Infr { get; }

	public ICommand ItemRemoveCommand { get; }
	public ICommand ItemRenameCommand { get; }
	public ICommand ItemApplyCommand { get; }
	public ICommand ItemSelectForLoginCommand { get; }

	public ICommand AddItemCommand { get; }
	public ICommand SaveCommand { get; }
	public ICommand GoBarsManagerCommand { get; }
	public ICommand ExportEnvironmentToFileCommand { get; }
	public ICommand ImportEnvironmentFromFileCommand { get; }

	private Item? _currentItem;
	public Item? CurrentItem
	{
		get => _currentItem;
		set
		{
			if (_currentItem == value)
				return;
			_currentItem = value;
			NotifyOfPropertyChange(() => CurrentItem);
		}
	}

	public BindableCollection<Item> Items { get; } = new();

	/// <summary>
	/// Nothing in this class changes this flag, so data is loaded on every activation and dropped
	/// on every deactivation instead of once at initialization.
	/// </summary>
	private bool _isLive = true;

	private bool _isAddDialogVisible;
	public bool IsAddDialogVisible { get => _isAddDialogVisible; set => SetPropertyValue(ref _isAddDialogVisible, value); }

	private string _newName = null!;
	public string NewName { get => _newName; set => SetPropertyValue(ref _newName, value); }

	public ICommand ToggleAddDialogCommand { get; }

	private void ToggleAddDialog()
	{
		IsAddDialogVisible = !IsAddDialogVisible;
		if (IsAddDialogVisible)
			_view?.SetFocusToNewNameTextBox();
	}

	private AfterLoginPolicy _afterLoginPolicy;

	public AfterLoginPolicy AfterLoginPolicy
	{
		get => _afterLoginPolicy;
		set
		{
			// Only a real change marks the manager modified, so the policy is written on the next
			// Save or on deactivation.
			if (_afterLoginPolicy == value)
				return;

			_afterLoginPolicy = value;

			IsModified = true;
			NotifyOfPropertyChange(() => AfterLoginPolicy);
		}
	}

	public IEnumerable<EnumMemberViewModel> AfterLoginPolicyChoices => EnumDataSource.FromType<AfterLoginPolicy>();

	public override bool IsSystemDocument => true;

	protected override bool SideDocument_OnShow() => true;

	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);
		_view = view as IUiProfilesManagerDocumentView;
	}

	public override object GetView(object? context = null) =>
		_view ?? base.GetView(context)!;

	#region Rabotnyaga

	protected override void OnInitialize()
	{
		base.OnInitialize();
		if (_isLive)
			return;

		LoadData();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (_isLive)
			LoadData();
		RefreshView();
		Infr.InEditUiProfiles = true;
	}

	protected override void OnDeactivate(bool close)
	{
		Infr.InEditUiProfiles = false;

		// Saving must come before Items.Clear because Save reads the items; reversing the order
		// would lose pending renames and default changes.
		if (IsModified)
			Save();
		if (_isLive)
			Items.Clear();
		base.OnDeactivate(close);
	}

	#endregion

	#region Операции

	private void LoadData()
	{
		var items = new List<Item>();
		// A null result from DbReadUiProfiles counts as no profiles; Items is replaced only after
		// every item, including its XML parsing, has been built.
		Infr.DbService.DbReadUiProfiles()?.ForEach(dto => items.Add(new(this, dto)));

		Items.Clear();
		Items.AddRange(items);
	}


	private void Save()
	{
		var dtos = new List<UiProfileDto>();
		// Each item sends only Id, Name and IsDefault through DbUpdateUiProfileEditableData,
		// because the XML is not part of the DTO.
		Items.ForEach(item => dtos.Add(item.ToDto()));

		foreach (var dto in dtos)
		{
			Infr.DbService.DbUpdateUiProfileEditableData(dto);
		}

		var userSettings = Infr.DataContext.GetUserSettings();
		// User settings are reassigned only when the policy differs from the stored value, so a
		// save that changed only items does not write them.
		if (_afterLoginPolicy != userSettings.AfterLoginPolicy)
		{
			userSettings.AfterLoginPolicy = _afterLoginPolicy;
			Infr.DataContext.AssignUserSettings(userSettings);
		}
		IsModified = false;
	}

	#endregion
}

/// <summary>The manager a profile item takes its commands from and marks modified (either generation).</summary>
public interface IUiProfilesItemOwner
{
	ICommand ItemRemoveCommand { get; }
	ICommand ItemRenameCommand { get; }
	ICommand ItemApplyCommand { get; }
	ICommand ItemSelectForLoginCommand { get; }
	bool IsModified { get; set; }
}

public class Item : ModelBase
{
	public Item(IUiProfilesItemOwner owner, UiProfileDto dto)
	{
		// Notification is off while the fields are filled and comes back on at the end, so only
		// later Name or IsDefault changes flag the owner modified.
		IsNotifying = false;

		_owner = owner;
		_id = dto.Id;
		_name = dto.Name;
		_isDefault = dto.IsDefault;
		Xml1 = dto.Xml1;

		Proceed();

		RemoveCommand = owner.ItemRemoveCommand;
		RenameCommand = owner.ItemRenameCommand;
		ApplyCommand = owner.ItemApplyCommand;
		SelectForLoginCommand = owner.ItemSelectForLoginCommand;

		IsNotifying = true;
	}

	private void Proceed()
	{
		// If GetInfo returns null, the counts stay zero and IsSplit stays false.
		var contentInfo = EnvironmentLoader.GetInfo(Xml1, TmLoadOptions.None);
		if (contentInfo == null)
			return;

		BarCount = contentInfo.BarCount;
		WidgetCount = contentInfo.WidgetCount;
		TabCount = contentInfo.TabCount;
		WinCount = contentInfo.WinCount;
		IsSplit = contentInfo.IsSplit;
	}

	private readonly IUiProfilesItemOwner _owner;

	public ICommand RemoveCommand { get; }
	public ICommand RenameCommand { get; }
	public ICommand ApplyCommand { get; }
	public ICommand SelectForLoginCommand { get; }

	private int _id;

	[Display(Name = "ID")]
	public int Id
	{
		get => _id;
		set => SetPropertyValue(ref _id, value);
	}

	private string _name;

	[Display(Name = "Наименование")]
	public string Name
	{
		get => _name;
		set
		{
			if (string.Equals(_name, value))
				return;
			_name = value;
			if (IsNotifying)
			{
				_owner.IsModified = true;
				NotifyOfPropertyChange(() => Name);
			}
		}
	}

	private bool _isDefault;

	[Display(Name = "По умолчанию")]
	public bool IsDefault
	{
		get => _isDefault;
		set
		{
			if (_isDefault == value)
				return;
			_isDefault = value;
			if (IsNotifying)
			{
				_owner.IsModified = true;
				NotifyOfPropertyChange(() => IsDefault);
				// Turning this item on runs the owner's select command, which clears IsDefault on
				// every other item. The nested set on this item returns early because its value
				// already matches.
				if (value)
					SelectForLoginCommand?.Execute(this);
			}
		}
	}

	public string Xml1 { get; private set; }

	public int BarCount { get; private set; }
	public int WidgetCount { get; private set; }
	public int TabCount { get; private set; }
	public int WinCount { get; private set; }
	public bool IsSplit { get; private set; }

	/// <summary>
	/// Carries only the editable fields; Xml1 and the parsed counts stay out of the DTO.
	/// </summary>
	public UiProfileDto ToDto()
	{
		var dto = new UiProfileDto
		{
			Id = Id,
			Name = Name,
			IsDefault = IsDefault
		};
		return dto;
	}
}
